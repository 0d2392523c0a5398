/*
 * Sets up the app's shared state and services at launch, picks the first page, and sends push
 * notification taps to the matching detail page. The constructor hooks a safe-area handler onto
 * modal pages and starts AppCenter, the SQLite-backed repository and the image loader. It then
 * shows a splash page that either opens normally or carries a post id and category ids. Static
 * PostId and CategoryId hold the pending notification target: the OneSignal opened handler fills
 * them, the category helpers read them, and ResetPushNotification clears them after a page is
 * pushed. The lazily built HomePage is the navigation root for those pushes; Logout and
 * ClearHomePage drop it and reset the followed-category list.
 */
using GARBEVEL.Library.Data;
using GARBEVEL.Library.Data.SQLite;
using TelleRo.Controls;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Tables;
using TelleRo.Views;
using Plugin.SecureStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Com.OneSignal;
using Com.OneSignal.Abstractions;
using FFImageLoading;
using FFImageLoading.Config;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using ModernHttpClient;
using TelleRo.NativeFeatures;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Acr.UserDialogs;
using TabbedPage = Xamarin.Forms.TabbedPage;

namespace TelleRo
{

    public partial class App : Application
    {
        /// <summary>
        /// Same dark value that SetSafeArea paints on page backgrounds.
        /// </summary>
        public static Color StatusBarColor = Color.FromHex("#232323");

        public static double ScreenWidth;
        public static double ScreenHeight;
        public static bool IsDetailArticleWebviewLoaded;
        public static bool IsWebViewLoaded;
        public static string iOSDeviceModel;

        /// <summary>
        /// Pending notification post id, where zero means none. HandleNotificationOpened writes it
        /// through TryParse, and ResetPushNotification sets it back to zero.
        /// </summary>
        static int PostId;
        /// <summary>
        /// Pending notification category ids; null or empty sends ParseCategoryPage straight to the
        /// generic news detail page.
        /// </summary>
        static IEnumerable<int> CategoryId;
        static MainPage homePage;

        /// <summary>
        /// Built on first read and rebuilt after ClearHomePage or Logout null the field, so the
        /// first read after a logout gets a fresh MainPage.
        /// </summary>
        public static MainPage HomePage
        {
            get
            {
                if (homePage == null)
                {
                    homePage = new MainPage();
                }
                return homePage;
            }
        }

        public Repository Repository
        {
            get;
            private set;
        }

        public bool IsFollowingChanged
        {
            get;
            set;
        }

        /// <summary>
        /// The as-cast yields null if the running Application is not this class.
        /// </summary>
        public static new App Current => Application.Current as App;
        public List<int> CategoryIdFollowed { get; set; }

        public List<VoteResponse> LikedPostVotes { get; set; }
        public bool IsLogin = false;

        #region Registration Cache Management
        /// <summary>
        /// Registration values held in memory only; ClearRegistrationCache nulls every one of them,
        /// including both password fields.
        /// </summary>
        public string Name { get; set; }
        public string Country { get; set; }
        public string Gender { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }

        public void ClearRegistrationCache()
        {
            Name = null;
            Country = null;
            Gender = null;
            BirthDate = null;
            Email = null;
            Password = null;
            ConfirmPassword = null;
        }
        #endregion

        public static IFirebaseAnalytic FirebaseAnalytic { get; private set; }

        public static string SearchWord { get; set; }

        /// <summary>
        /// A postId of 0 means a normal launch; any other value opens the splash page with that
        /// post and its categories.
        /// </summary>
        public App(int postId = 0, IEnumerable<int> categoryId = null)
        {
            FirebaseAnalytic = DependencyService.Get<IFirebaseAnalytic>();

            #region main page safe area
            // Every modal push adds an Appearing handler, so the safe area is applied again each
            // time that modal appears. Pages implementing IOverrideSafeAreaInsets are left to set
            // their own padding.
            ModalPushing += (sender, e) =>
            {
                // Workaround for https://github.com/xamarin/Xamarin.Forms/issues/13190
                e.Modal.Appearing += (s, ee) =>
                {
                    if (!(e.Modal is IOverrideSafeAreaInsets))
                    {
                        SetSafeArea(e.Modal);
                    }
                };
            };
            #endregion

            PostId = postId;
            CategoryId = categoryId;
            InitializeComponent();

            AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;

            AppCenter.Start("android={Your Android App secret};" +
                            "ios={Your iOS App secret}",
                typeof(Analytics), typeof(Crashes));
            DLToolkit.Forms.Controls.FlowListView.Init();

            // Init database.
            Repository = new Repository(new SQLiteDatabase(DependencyService.Get<SQLiteConfiguration>()));

            CategoryIdFollowed = new List<int>();

            LikedPostVotes = new List<VoteResponse>();

            // Image downloads go through an HttpClient built on NativeMessageHandler, with bitmap
            // optimizations turned off.
            var config = new Configuration
            {
                BitmapOptimizations = false,
                HttpClient = new HttpClient(new NativeMessageHandler())
            };

            ImageService.Instance.Initialize(config);

            // For example, postId 42 gives SplashScreenPage(false, 42, categoryId), while postId 0
            // gives SplashScreenPage(true, 0, null) and ignores any categoryId passed in.
            if (postId == 0)
            {
                MainPage = new NavigationPage(new SplashScreenPage(true, 0, null))
                {
                    BarTextColor = Color.White
                };
            }
            else
            {
                MainPage = new NavigationPage(new SplashScreenPage(false, PostId, categoryId))
                {
                    BarTextColor = Color.White
                };
            }

            // The splash page has already received the post and category values as arguments, so
            // clearing the statics here leaves them free for the notification-opened handler.
            ResetPushNotification();

            // Passed to the OneSignal builder through Settings: automatic prompting is on and
            // in-app launch URLs are off.
            var tags = new Dictionary<string, bool>();
            tags.Add("kOSSettingsKeyAutoPrompt", true);
            tags.Add("kOSSettingsKeyInAppLaunchURL", false);
            OneSignal.Current.StartInit("YOUR_ONESIGNAL_APP_ID")
              .HandleNotificationReceived(HandleNotificationReceived)
              .HandleNotificationOpened(HandleNotificationOpened)
              .Settings(tags)
              .InFocusDisplaying(OSInFocusDisplayOption.Notification) // To eneable push notification if app is open in current screen
              .EndInit();

            OneSignal.Current.SetSubscription(true);
        }

        /// <summary>
        /// Only logged-in users get the profile view in the side menu; everyone else gets an alert.
        /// </summary>
        private async void Handle_Tapped(object sender, EventArgs e)
        {
            if (Current.IsLogin)
            {
                HomePage.SideMenu.ChangeLayout(new ProfileView(), "", false);
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("You need to login first to follow categories");
            }
        }

        /// <summary>
        /// Removes the six stored credential and profile keys and marks the user logged out. Once
        /// user_id is gone, OnResume no longer reloads followed categories.
        /// </summary>
        public void ClearCache()
        {
            CrossSecureStorage.Current.DeleteKey("access_token");
            CrossSecureStorage.Current.DeleteKey("access_token_secret");
            CrossSecureStorage.Current.DeleteKey("user_id");
            CrossSecureStorage.Current.DeleteKey("user_email");
            CrossSecureStorage.Current.DeleteKey("user_name");
            CrossSecureStorage.Current.DeleteKey("user_avatar");

            Current.IsLogin = false;

            Current.CategoryIdFollowed = new List<int>();
        }

        /// <summary>
        /// Forces the next HomePage read to build a new page and empties the followed categories.
        /// </summary>
        public static void ClearHomePage()
        {
            homePage = null;
            Current.CategoryIdFollowed = new List<int>();
        }

        public static void ResetPushNotification()
        {
            PostId = 0;
            CategoryId = null;
        }

        /// <summary>
        /// Clears storage before replacing MainPage, so the sign-in page starts with no login
        /// state. The notification tags are deleted last.
        /// </summary>
        public void Logout()
        {
            ClearCache();
            homePage = null;
            MainPage = new NavigationPage(new SignInOptionPage())
            {
                BarTextColor = Color.White
            };

            FirebaseAnalytic.TrackEvent(EventName.LOGOUT, EventKey.none, string.Empty);
            OneSignal.Current.DeleteTags(ParseHelper.ParseTags());
        }

        protected override void OnStart()
        {

        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            // The stored id must be an integer string, because int.Parse converts it before the
            // followed categories are reloaded.
            var userId = CrossSecureStorage.Current.GetValue("user_id", null);
            if (!string.IsNullOrWhiteSpace(userId))
            {
                Current.CategoryIdFollowed = ParseHelper.ParseFollowCategory(int.Parse(userId));
            }
        }


        /// <summary>
        /// Applied to avoid the Navigation Bar appears on the top of modal page
        /// This method is triggered each time a page is resumed
        /// </summary>
        public static void SetSafeArea(Xamarin.Forms.Page page, Thickness padding = default)
        {
            var safeArea = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(page.On<Xamarin.Forms.PlatformConfiguration.iOS>());

            // Thickness is a struct, so an explicit all-zero padding counts as default too.
            // SetSafeArea(page) keeps the platform insets but zeroes Top, while SetSafeArea(page,
            // new Thickness(0, 20, 0, 0)) uses that padding exactly.
            if (padding == default)
            {
                // If no real safe area then set Top to 0
                safeArea.Top = 0;
            }
            else
            {
                // use the given special treatment
                safeArea = padding;
            }

            page.Padding = safeArea;

            page.BackgroundColor = Color.FromHex("#232323");
        }

        #region One Signal
        private static void HandleNotificationReceived(OSNotification notification)
        {
            var message = notification.payload.body;
        }
        
        /// <summary>
        /// Tries each category in order, and the first one with a dedicated page wins. For example,
        /// with [5, works id], 5 matches nothing and the works id pushes NewsDetailPage with the
        /// flag true. If no id matches, the generic detail page is pushed.
        /// </summary>
        static async void ParseCategoryPage()
        {
            if (CategoryId != null && CategoryId.Any())
            {
                foreach (var category in CategoryId)
                {
                    // A match returns early and skips the reset at the end, because
                    // IsCategoryPageFound clears the pending target itself.
                    if (await IsCategoryPageFound(category))
                        return;
                }
                await HomePage.Navigation.PushAsync(new NewsDetailPage(new NewsTable
                {
                    NewsId = PostId
                }, false, postId: PostId));
            }
            else
            {
                await HomePage.Navigation.PushAsync(new NewsDetailPage(new NewsTable
                {
                    NewsId = PostId
                }, false, postId: PostId));
            }
            ResetPushNotification();
        }

        /// <summary>
        /// Compares the id against three category constants, each parsed to int on every call. It
        /// pushes the matching page for the pending PostId and returns true, or returns false with
        /// nothing pushed.
        /// </summary>
        private static async Task<bool> IsCategoryPageFound(int category) 
        {
            if (category == int.Parse(Constants.TheWorksCategories))
            {
                await HomePage.Navigation.PushAsync(
                    new NewsDetailPage(new NewsTable { NewsId = PostId }, true, postId: PostId));
                ResetPushNotification();
                return true;
            }
            if (category == int.Parse(Constants.ShareableImagesCategories))
            {
                // These detail pages take a one-item collection built from only the post id, with
                // 0 and 1 passed alongside the PostId.
                var newsTable = new NewsTable { NewsId = PostId };
                var newsTables = new ObservableRangeCollection<NewsTable> { newsTable };
                await HomePage.Navigation.PushAsync(
                    new ShareableImagesDetailPage(newsTables, 0, 1, PostId));
                ResetPushNotification();
                return true;
            }
            if (category == int.Parse(Constants.LockScreensCategories))
            {
                var newsTable = new NewsTable { NewsId = PostId };
                var newsTables = new ObservableRangeCollection<NewsTable> { newsTable };
                await HomePage.Navigation.PushAsync(
                    new LockscreensDetailPage(newsTables, 0, 1, PostId));
                ResetPushNotification();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Acts only when a user is logged in and the payload has additional data. A payload with
        /// both post_id and category_ids goes through category routing; a payload with only post_id
        /// opens the generic detail page.
        /// </summary>
        private static async void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
            var payload = result.notification.payload;
            if (Current.IsLogin && payload.additionalData != null)
            {
                try
                {
                    if (payload.additionalData.ContainsKey("post_id") &&
                        payload.additionalData.ContainsKey("category_ids"))
                    {
                        var categoryIds = payload.additionalData["category_ids"].ToString();
                        if (!string.IsNullOrWhiteSpace(categoryIds))
                        {
                            // For example, "3,7" becomes [3, 7] and "3" becomes [3].
                            if (categoryIds.Contains(","))
                            {
                                // Parsed here with ToList, so a blank or non-numeric id throws
                                // inside this try block.
                                CategoryId = categoryIds.Split(',').Select(x => int.Parse(x)).ToList();
                            }
                            else
                            {
                                CategoryId = new List<int>
                                {
                                    int.Parse(categoryIds)
                                };
                            }
                        }
                        // TryParse writes straight into the static PostId. On failure PostId
                        // becomes 0 and nothing is pushed, even if CategoryId was just set.
                        if (int.TryParse(payload.additionalData["post_id"].ToString(), out PostId))
                        {
                            //navigate to article detail page
                            ParseCategoryPage();
                        }
                    }
                    else if (payload.additionalData.ContainsKey("post_id"))
                    {
                        // With no category ids the generic detail page is always used, followed by
                        // a reset of the pending target.
                        if (int.TryParse(payload.additionalData["post_id"].ToString(), out PostId))
                        {
                            //navigate to article detail page
                            await HomePage.Navigation.PushAsync(new NewsDetailPage(new NewsTable
                            {
                                NewsId = PostId
                            }, false, postId: PostId));
                            ResetPushNotification();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Parse failures and navigation errors inside the try are logged with the full
                    // exception text rather than shown to the user.
                    LoggingService.Instance.LogWithCurrentMethodName(new Dictionary<string, string> { { "Payload1", e.ToString() } });
                }
            }
        }
        #endregion

    }
}
