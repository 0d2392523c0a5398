/*
 * Builds and runs the app's slide-out navigation menu, which opens from the right. The constructor
 * attaches one handler to every menu item. That handler works out which item was used and then
 * does one of four things: swaps in a content view, toggles a submenu, starts a search, or opens
 * the donate link. Each content view is created the first time it is chosen and kept in a field
 * for reuse. ChangeLayout saves or reloads user data as views are left and entered, then replaces
 * the main page's root content. SendAnalytic compares the new view against those same cached
 * fields to choose a page name.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TelleRo.Controls;
using TelleRo.Helpers;
using TelleRo.ViewModels;
using SlideOverKit;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelleRo.Views
{
    public partial class DetailSideMenu : SlideMenuView
    {
        Page _Page;

        /// <summary>
        /// Each view is built the first time it is selected, through ??=, and then reused. A view
        /// therefore keeps its state when the user switches away and back. SendAnalytic matches
        /// views against these fields by Equals.
        /// </summary>
        ProfileView _ProfileView;
        LatestView _LatestView;
        NewsView _DevotionalView;
        NewsView _InTheNews;
        NewsView _Entertainment;
        SubcategoryView _Faith;
        SubcategoryView _Relationships;
        SubcategoryView _EverydayLiving;
        SubcategoryView _World;
        NewsView _FaithdrivenStories;
        NewsView _EditorsPick;
        NewsView _Opinions;
        NewsView _AskDortanex;
        TheWorksView _TheWorksView;
        LockscreensView _LockscreenView;
        ShareableImagesView _ShareableImageView;
        AboutView _AboutView;
        ContributeView _ContributeView;

        /// <summary>
        /// The view most recently put into the root layout by ChangeLayout. It is null until the
        /// first call, so ChangeLayout falls back to the root layout's first child.
        /// </summary>
        public View PrevView { get; private set; }

        /// <summary>
        /// A single recognizer is shared by every tappable item, so SelectedMenuHandler tells the
        /// items apart by the sender, not by which recognizer fired.
        /// </summary>
        readonly TapGestureRecognizer _TapMenuRecognizer;

        public DetailSideMenu(Page page)
        {
            InitializeComponent();
            BindingContext = new MenuViewModel();
            _Page = page;

            // Sets the top margin to 40 on iOS devices whose model name contains "iPhone X" and to
            // 20 everywhere else; on Android, for example, the margin is 20.
            SideMenuScrollView.Margin = Device.RuntimePlatform == "iOS" && App.iOSDeviceModel.Contains("iPhone X") ? new Thickness(0, 40, 0, 0) : new Thickness(0, 20, 0, 0);
            IsFullScreen = true;
            WidthRequest = 250;
            MenuOrientations = MenuOrientation.RightToLeft;
            BackgroundColor = App.StatusBarColor;
            BackgroundViewColor = Color.Transparent;

            // Taps, the search entry's Completed event and button clicks all go to the same
            // handler.
            _TapMenuRecognizer = new TapGestureRecognizer();
            _TapMenuRecognizer.Tapped += SelectedMenuHandler;
            searchButton.GestureRecognizers.Add(_TapMenuRecognizer);
            SearchEntry.Completed += SelectedMenuHandler;
            openProfile.GestureRecognizers.Add(_TapMenuRecognizer);
            latestMenu.GestureRecognizers.Add(_TapMenuRecognizer);
            devotionals.GestureRecognizers.Add(_TapMenuRecognizer);
            expandTrending.GestureRecognizers.Add(_TapMenuRecognizer);
            openInTheNews.GestureRecognizers.Add(_TapMenuRecognizer);
            openEntertainment.GestureRecognizers.Add(_TapMenuRecognizer);
            expandTopics.GestureRecognizers.Add(_TapMenuRecognizer);
            openFaith.GestureRecognizers.Add(_TapMenuRecognizer);
            openRelationships.GestureRecognizers.Add(_TapMenuRecognizer);
            openEverydayLiving.GestureRecognizers.Add(_TapMenuRecognizer);
            openWorld.GestureRecognizers.Add(_TapMenuRecognizer);
            expandFeatures.GestureRecognizers.Add(_TapMenuRecognizer);
            openFaithdrivenStory.GestureRecognizers.Add(_TapMenuRecognizer);
            openEditorsPick.GestureRecognizers.Add(_TapMenuRecognizer);
            openOpinions.GestureRecognizers.Add(_TapMenuRecognizer);
            openAskDortanex.GestureRecognizers.Add(_TapMenuRecognizer);
            expandArt.GestureRecognizers.Add(_TapMenuRecognizer);
            openProjects.GestureRecognizers.Add(_TapMenuRecognizer);
            openLockscreens.GestureRecognizers.Add(_TapMenuRecognizer);
            openShareableImages.GestureRecognizers.Add(_TapMenuRecognizer);
            openAbout.GestureRecognizers.Add(_TapMenuRecognizer);
            openContribute.Clicked += SelectedMenuHandler;
            openDonate.Clicked += SelectedMenuHandler;
        }

        /// <summary>
        /// Only fills in the search text; no search runs until the user taps search or completes
        /// the entry.
        /// </summary>
        public DetailSideMenu(Page page, string searchWord) : this(page)
        {
            SearchEntry.Text = searchWord;
        }

        #region Event

        /// <summary>
        /// Checks the sender's type first, then its identity. Each matched branch returns, and a
        /// sender that matches nothing does nothing.
        /// </summary>
        void SelectedMenuHandler(object sender, EventArgs e)
        {
            // Shared by the search icon and the entry's Completed event.
            void searchNews()
            {
                // For empty or whitespace text, the alert is shown and the menu stays open.
                if (string.IsNullOrWhiteSpace(SearchEntry.Text))
                {
                    App.HomePage.DisplayAlert("Error", "Please enter a search term", "OK");
                    return;
                }

                // Reuses a search page that is already on top of the navigation stack instead of
                // pushing a second one. Either way the menu closes without animation.
                if (App.Current.MainPage is NavigationPage mainPage && mainPage.CurrentPage is SearchPage searchPage)
                    searchPage.Search(SearchEntry.Text);
                else
                    Navigation.PushAsync(new SearchPage(SearchEntry.Text));
                HideWithoutAnimations();
            }

            if (sender is ExtLabel menu)
            {
                // Picks a (view, title) pair. The cast to View in the first arm gives every arm a
                // common tuple type. Any label not matched here, such as the latest item, gets
                // LatestView with an empty title.
                var (nextView, nextViewTitle) = menu switch
                {
                    var o when o == devotionals => ((View)(_DevotionalView ??= new NewsView(Constants.DevotionalsCategories)), "Devotionals"),

                    var o when o == openInTheNews => (_InTheNews ??= new NewsView(Constants.InTheNewsCategories), "In The News"),
                    var o when o == openEntertainment => (_Entertainment ??= new NewsView(Constants.EntertainmentCategories), "Entertainment"),

                    var o when o == openFaith => (_Faith ??= new SubcategoryView("FAITH", Constants.FaithSubcategories), "Faith"),
                    var o when o == openRelationships => (_Relationships ??= new SubcategoryView("RELATIONSHIPS", Constants.RelationshipsSubcategories), "Relationships"),
                    var o when o == openEverydayLiving => (_EverydayLiving ??= new SubcategoryView("EVERYDAY\tLIVING", Constants.EveerydayLivingSubcategories), "Everyday Living"),
                    var o when o == openWorld => (_World ??= new SubcategoryView("WORLD", Constants.WorldSubcategories), "World"),

                    var o when o == openFaithdrivenStory => (_FaithdrivenStories ??= new NewsView(Constants.FaithdrivenStoriesCategories), "Faith-driven Stories"),
                    var o when o == openEditorsPick => (_EditorsPick ??= new NewsView(Constants.EditorsPickCategories), "Editor's Picks"),
                    var o when o == openOpinions => (_Opinions ??= new NewsView(Constants.OpinionsCategories), "Opinions"),
                    var o when o == openAskDortanex => (_AskDortanex ??= new NewsView(Constants.AskDortanexCategories), "Ask DORTANEX"),

                    var o when o == openProjects => (_TheWorksView ??= new TheWorksView(), "Art Projects"),
                    var o when o == openLockscreens => (_LockscreenView ??= new LockscreensView(Constants.LockScreensCategories), "Lockscreens"),
                    var o when o == openShareableImages => (_ShareableImageView ??= new ShareableImagesView(Constants.ShareableImagesCategories), "Shareable Images"),

                    var o when o == openAbout => (_AboutView ??= new AboutView(), "About"),
                    _ => (_LatestView ??= new LatestView(), string.Empty)
                };

                ChangeLayout(nextView, nextViewTitle);
                return;
            }

            if (sender is ExtButton button)
            {
                // Contribute is shown with an empty navigation title.
                if (button.Equals(openContribute))
                {
                    ChangeLayout(_ContributeView ??= new ContributeView(), "");
                    return;
                }
                if (button.Equals(openDonate))
                {
                    // Opens the external browser without awaiting, leaves the current layout
                    // unchanged and records a page hit.
                    Browser.OpenAsync(new Uri("https://www.ministry.example/donate", UriKind.Absolute));
                    App.FirebaseAnalytic.TrackPage("LANDING_PAGE - DONATE");
                    return;
                }
            }

            if (sender is StackLayout container)
            {
                // The profile needs a logged-in user; otherwise an alert is shown and the current
                // view stays.
                if (container.Equals(openProfile))
                {
                    if (App.Current.IsLogin)
                        ChangeLayout(_ProfileView ??= new ProfileView(), string.Empty);
                    else
                        UserDialogs.Instance.AlertAsync("You need to login first to see or edit profile.");

                    return;
                }

                // The section headers only show or hide their submenus; they never change the
                // content view.
                if (container.Equals(expandTrending))
                {
                    ExpandMenu(trendingLabel, trendingArrow, trendingMenu);
                    return;
                }
                if (container.Equals(expandTopics))
                {
                    ExpandMenu(topicsLabel, topicsArrow, topicsMenu);
                    return;
                }
                if (container.Equals(expandFeatures))
                {
                    ExpandMenu(featuresLabel, featuresArrow, featuresMenu);
                    return;
                }
                if (container.Equals(expandArt))
                {
                    ExpandMenu(artLabel, artArrow, artMenu);
                    return;
                }
            }

            if (sender is Image image)
            {
                if (image.Equals(searchButton))
                {
                    searchNews();
                    return;
                }
            }

            if (sender is Entry entry)
            {
                if (entry.Equals(SearchEntry))
                {
                    searchNews();
                    return;
                }
            }
        }

        /// <summary>
        /// Reads the submenu's visibility before flipping it. For a hidden submenu, the label turns
        /// F05A22, the arrow becomes arrow_up_collapse and the submenu appears; for a visible one,
        /// the label turns white, the arrow becomes arrow_down_expand and the submenu hides.
        /// </summary>
        void ExpandMenu(ExtLabel menu, Image expandImage, StackLayout subMenu)
        {
            menu.TextColor = subMenu.IsVisible ? Color.White : Color.FromHex("F05A22");
            expandImage.Source = subMenu.IsVisible ? "arrow_down_expand" : "arrow_up_collapse";
            subMenu.IsVisible = !subMenu.IsVisible;
        }

        #endregion

        #region View

        public void ChangeLayout(View view, string title)
        {
            // Leave Profile View - Save Profile
            var profileViewModelBack = (PrevView ?? MainPage.RootLayout.Children.First()).BindingContext as ProfileViewModel;
            // Profile settings are saved without awaiting when leaving the profile view, so
            // navigation does not wait for the save; it runs on the main thread, as it shows
            // dialogs and changes bound values.
            if (profileViewModelBack != null)
                Device.BeginInvokeOnMainThread(async () => { await profileViewModelBack.Save(); });

            // Enter Profile View - Reload Profile
            var profileView = view as ProfileView;
            // Only one branch of this chain runs. A profile view reloads only for a logged-in
            // user. When nobody is logged in, a profile view drops through the later checks,
            // matches none of them, and is shown without a reload.
            if (profileView is View && App.Current.IsLogin)
                Device.BeginInvokeOnMainThread(async () => { await profileView.ReloadUser(); });
            else
            {
                var profileDetailView = view as ProfileDetailView;
                if (profileDetailView is View && App.Current.IsLogin)
                    Device.BeginInvokeOnMainThread(async () => { await profileDetailView.ReloadUser(); });
                else
                {
                    // Enter Latest View - Rfresh latest view
                    if (view.BindingContext is LatestViewModel latestViewModel)
                    {
                        // The latest posts are fetched again every time this view is entered. The
                        // title is forced to empty whatever the caller passed.
                        latestViewModel.GetPosts(10);
                        title = "";
                    }
                    else
                    {
                        // Enter Contribute View - Reload User
                        var contributeView = view as ContributeView;
                        // Contribute and About reload the user on the main thread, whether or not
                        // anyone is logged in.
                        if (contributeView is ContributeView)
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await contributeView.ReloadUser();
                            });
                        else
                        {
                            // Enter About View - Reload User
                            var aboutView = view as AboutView;
                            if (aboutView is AboutView)
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await aboutView.ReloadUser();
                                });
                        }
                    }
                }
            }

            // The swap happens only after the save and reload work has been queued. Because that
            // work is queued rather than awaited, it can finish after the new view is already on
            // screen.
            App.HomePage.HideMenu();
            // Must be set before the next call, because that call reads PrevView to decide whether
            // a profile save is needed when leaving this view.
            PrevView = view;
            MainPage.RootLayout.Children.Clear();
            MainPage.RootLayout.Children.Add(view);
            MainPage.NavBar.SetTitle(title);
            // Not awaited. It drops any pages pushed on top, such as a search page, so the new
            // content is visible at the root.
            App.Current.MainPage.Navigation.PopToRootAsync();
            App.HomePage.MoveFromDetail(title, view);

            SendAnalytic(view);
        }

        /// <summary>
        /// Matches the view against the cached fields in order, and the first match sends its page
        /// name. Views with no branch here, such as profile, subcategory, faith-driven stories,
        /// editor's picks, opinions and ask views, send nothing from this method.
        /// </summary>
        void SendAnalytic(View currentView)
        {
            if (currentView.Equals(_LatestView))
                App.FirebaseAnalytic.TrackPage("HOMEPAGE");
            else if (currentView.Equals(_DevotionalView))
                App.FirebaseAnalytic.TrackPage("ARCHIVE_PAGE - WRITINGS - DEVOTIONALS");
            else if (currentView.Equals(_InTheNews))
                App.FirebaseAnalytic.TrackPage("ARCHIVE_PAGE - WRITINGS - IN_THE_NEWS");
            else if (currentView.Equals(_Entertainment))
                App.FirebaseAnalytic.TrackPage("ARCHIVE_PAGE - WRITINGS - ENTERTAINMENT");
            else if (currentView.Equals(_TheWorksView))
                App.FirebaseAnalytic.TrackPage("ARCHIVE_PAGE - ART - ART_PROJECTS");
            else if (currentView.Equals(_LockscreenView))
                App.FirebaseAnalytic.TrackPage("ARCHIVE_PAGE - ART - LOCKSCREENS");
            else if (currentView.Equals(_ShareableImageView))
                App.FirebaseAnalytic.TrackPage("ARCHIVE_PAGE - ART - SHAREABLE_IMAGES");
            else if (currentView.Equals(_AboutView))
                App.FirebaseAnalytic.TrackPage("LANDING_PAGE - ABOUT");
            else if (currentView.Equals(_ContributeView))
                App.FirebaseAnalytic.TrackPage("LANDING_PAGE - CONTRIBUTE");
        }

        #endregion
    }
}
