/*
 * Decides where the app goes after launch and sets the splash image. The constructor stores its
 * arguments and, on iOS, picks an image for the device model or screen size. Each time the page
 * appears, it reads stored credentials. Without an access token it waits, marks the app logged
 * out, shows the sign-in options and deletes the OneSignal tags. With a token it waits a shorter
 * time, marks the app logged in, loads followed categories and makes the home page the root. If
 * the app was opened from a notification, it then pushes the matching detail page onto the home
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.OneSignal;
using TelleRo.Helpers;
using TelleRo.Services;
using TelleRo.Tables;
using Plugin.SecureStorage;
using Xamarin.Forms;

namespace TelleRo.Views
{
    public partial class SplashScreenPage : ContentPage
    {
        /// <summary>
        /// When false, both launch delays become 0 ms, so the main page is replaced immediately.
        /// </summary>
        bool _IsWithSplashImage;
        /// <summary>
        /// News id carried by a push notification; 0 means no notification and skips all
        /// notification routing.
        /// </summary>
        int _IdFromNotification;
        /// <summary>
        /// Category ids are checked in order against the three special categories; null or empty
        /// means no category routing.
        /// </summary>
        private IEnumerable<int> _CategoryIdsFromNotification;

        public SplashScreenPage(bool isWithSplashImage = true,
            int idFromNotification = 0,
            IEnumerable<int> categoryIdFromNotification = null)
        {
            _IsWithSplashImage = isWithSplashImage;

            _IdFromNotification = idFromNotification;

            _CategoryIdsFromNotification = categoryIdFromNotification;

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            if (Device.RuntimePlatform == Device.iOS)
            {
                // iPhone X models get their own image with AspectFit and return early, skipping
                // the screen-size checks below.
                if (App.iOSDeviceModel.Contains("iPhone X"))
                {
                    SplashLayout.Margin = new Thickness(0, 20, 0, 0);

                    SplashScreenImage.Source = "bgsplash_iphonex.jpg";
                    SplashScreenImage.Aspect = Xamarin.Forms.Aspect.AspectFit;
                    return;
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    SplashLayout.Margin = new Thickness(0, 20, 0, 0);

                    // For example, 1024x1366 gets the @4x image and 768x1024 gets @3x; smaller
                    // screens keep the current source.
                    if (App.ScreenWidth >= 1024 && App.ScreenHeight >= 1366)
                    {
                        SplashScreenImage.Source = "bg_splash@4x.jpg";
                    }
                    else if (App.ScreenWidth >= 768 && App.ScreenHeight >= 1024)
                    {
                        SplashScreenImage.Source = "bg_splash@3x.jpg";
                    }
                }
            }

        }

        /// <summary>
        /// The navigation logic runs on every appearance of this page, not only the first.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await ShowLoginPage();
        }

        async Task ShowLoginPage()
        {
            var accessToken = CrossSecureStorage.Current.GetValue("access_token");
            var accessTokenSecret = CrossSecureStorage.Current.GetValue("access_token_secret");
            var userId = CrossSecureStorage.Current.GetValue("user_id");

            // Only the access token chooses the branch; the stored user_id is used only at the end
            // of the logged-in path.
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                await Task.Delay(_IsWithSplashImage ? 3000 : 0);

                App.Current.IsLogin = false;

                Application.Current.MainPage = new NavigationPage(new SignInOptionPage())
                {
                    BarTextColor = Color.White
                };

                //Remove Tags from OneSignal
                var tags = ParseHelper.ParseTags();
                // The tags are deleted after the sign-in page is already showing.
                OneSignal.Current.DeleteTags(tags);
            }
            else
            {
                await Task.Delay(_IsWithSplashImage ? 1500 : 0);

                App.Current.IsLogin = true;

                var userService = new UserService();
                var user = await userService.GetCurrentUser(false);

                // Followed categories come from the fetched user here; the stored user_id at the
                // end of this branch can overwrite them.
                if (user != null)
                {
                    App.Current.CategoryIdFollowed = ParseHelper.ParseFollowCategory(user.UserId);
                }

                // The home page must be root before the pushes below use App.HomePage.Navigation.
                App.Current.MainPage = new NavigationPage(App.HomePage)
                {
                    BarTextColor = Color.White
                };

                // An id with a non-empty category list goes through category routing; an id alone
                // opens news detail. ParseCategoryPage is not awaited, so the code below runs
                // while it is still pushing pages.
                if (_IdFromNotification != 0 && _CategoryIdsFromNotification != null && _CategoryIdsFromNotification.Any())
                {
                    ParseCategoryPage();
                }
                else if (_IdFromNotification != 0)
                {
                    await App.HomePage.Navigation.PushAsync(new NewsDetailPage(new NewsTable { NewsId = _IdFromNotification }, false, _IdFromNotification));
                }

                App.ResetPushNotification();

                if (!string.IsNullOrWhiteSpace(userId))
                {
                    // int.Parse requires the stored id to be numeric.
                    App.Current.CategoryIdFollowed = ParseHelper.ParseFollowCategory(int.Parse(userId));
                }
            }
        }

        /// <summary>
        /// Tries each category in list order, and the first special category opens its page and
        /// stops. For example, with [5, The Works], 5 matches nothing and The Works opens. If none
        /// match, it falls back to plain news detail.
        /// </summary>
        async void ParseCategoryPage()
        {
            if (_CategoryIdsFromNotification != null && _CategoryIdsFromNotification.Any())
            {
                foreach (var category in _CategoryIdsFromNotification)
                {
                    var isFound = await IsCategoryPageFound(category);

                    if (isFound)
                    {
                        return;
                    }
                }

                // If no category to open
                await App.HomePage.Navigation.PushAsync(new NewsDetailPage(new NewsTable { NewsId = _IdFromNotification }, false, _IdFromNotification));
            }

            App.ResetPushNotification();
        }

        /// <summary>
        /// Compares against three category constants parsed as ints; each match pushes its page and
        /// returns true. The single news item is wrapped in a one-item collection for the image
        /// pages.
        /// </summary>
        async Task<bool> IsCategoryPageFound(int category)
        {
            // The Works
            if (category == int.Parse(Constants.TheWorksCategories))
            {
                await App.HomePage.Navigation.PushAsync(new NewsDetailPage(new NewsTable { NewsId = _IdFromNotification }, true, _IdFromNotification));

                App.ResetPushNotification();

                return true;
            }

            // New Shareable Images
            if (category == int.Parse(Constants.ShareableImagesCategories))
            {
                var news = new NewsTable { NewsId = _IdFromNotification };
                var newsDatas = new ObservableRangeCollection<NewsTable>() { news };

                await App.HomePage.Navigation.PushAsync(new ShareableImagesDetailPage(newsDatas, 0, 1, _IdFromNotification));

                App.ResetPushNotification();

                return true;
            }

            // New Lockscreens
            if (category == int.Parse(Constants.LockScreensCategories))
            {
                var news = new NewsTable { NewsId = _IdFromNotification };
                var newsDatas = new ObservableRangeCollection<NewsTable>() { news };

                await App.HomePage.Navigation.PushAsync(new LockscreensDetailPage(newsDatas, 0, 1, _IdFromNotification));

                App.ResetPushNotification();

                return true;
            }

            // False lets the caller try the next category.
            return false;
        }
    }
}
