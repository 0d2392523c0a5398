/*
 * Runs the app's slide-out side menu, turning taps on its labels, buttons, containers, search
 * image and search entry into changes of the main page's content area. One shared tap recognizer
 * and the Clicked/Completed events all lead to SelectedMenuHandler, which works out the target
 * from the sender's type and identity. Section views are created on first use and then cached in
 * fields, so revisiting a section shows the same instance. ChangeLayout swaps the view into
 * MainPage.RootLayout, updates the nav bar title, keeps the shared back stack, raises
 * LayoutChangedEvent and sends a page-tracking call through SendAnalytic.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using TelleRo.Controls;
using TelleRo.Helpers;
using TelleRo.ViewModels;
using SlideOverKit;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelleRo.Views
{
    public partial class MasterSideMenu : SlideMenuView
    {
        /// <summary>
        /// Cached section views stay null until their menu item is first tapped; SendAnalytic
        /// compares against these same fields, so a section shows up in tracking only once it has
        /// been created.
        /// </summary>
        private LatestView _LatestView;
        private NewsView _DevotionalView;
        private NewsView _InTheNews;
        private NewsView _Entertainment;
        private SubcategoryView _Faith;
        private SubcategoryView _Relationships;
        private SubcategoryView _EverydayLiving;
        private SubcategoryView _World;
        private NewsView _FaithdrivenStories;
        private NewsView _EditorsPick;
        private NewsView _Opinions;
        private NewsView _AskYmi;
        private TheWorksView _TheWorksView;
        private LockscreensView _LockscreenView;
        private ShareableImagesView _ShareableImageView;
        private AboutView _AboutView;
        private ContributeView _ContributeView;
        /// <summary>
        /// Created in the constructor and public, unlike the lazily created views; the profile item
        /// always shows this one instance.
        /// </summary>
        public ProfileView ProfileView;

        /// <summary>
        /// Shared back stack; ChangeLayout reads and fills it, and its emptiness decides whether
        /// the nav bar shows a back button.
        /// </summary>
        private readonly Backstackhelper _BackstackHelper;
        /// <summary>
        /// One recognizer is attached to every tappable element, so the handler has to tell targets
        /// apart by the sender.
        /// </summary>
        private readonly TapGestureRecognizer _TapMenuRecognizer;

        /// <summary>
        /// The view currently shown. ChangeLayout reads its BindingContext right away, so it must
        /// never be null.
        /// </summary>
        public View PrevView { get; private set; }

        public event EventHandler<View> LayoutChangedEvent;

        /// <summary>
        /// The latest view passed in is both the starting content and the home entry put on an
        /// empty back stack.
        /// </summary>
        public MasterSideMenu(Backstackhelper backstackHelper, LatestView latestView)
        {
            InitializeComponent();
            BindingContext = new MenuViewModel();

            // The top margin is 40 when running on iOS and the device model string contains the
            // checked model, otherwise 20.
            SideMenuScrollView.Margin = Device.RuntimePlatform == Device.iOS && App.iOSDeviceModel.Contains("iPhone X") ?
                                        new Thickness(0, 40, 0, 0) : new Thickness(0, 20, 0, 0);

            IsFullScreen = true;
            WidthRequest = 250;
            MenuOrientations = MenuOrientation.RightToLeft;

            _BackstackHelper = backstackHelper;
            _LatestView = latestView;
            // Set before any ChangeLayout call so that PrevView.BindingContext can be read safely
            // on the first navigation.
            PrevView = _LatestView;

            ProfileView = new ProfileView();
            // ReloadUser returns a Task that is not awaited here, so the constructor finishes
            // before the user data arrives.
            ProfileView.ReloadUser();

            BackgroundColor = App.StatusBarColor;
            BackgroundViewColor = Color.Transparent;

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
            openAskYmi.GestureRecognizers.Add(_TapMenuRecognizer);

            expandArt.GestureRecognizers.Add(_TapMenuRecognizer);
            openProjects.GestureRecognizers.Add(_TapMenuRecognizer);
            openLockscreens.GestureRecognizers.Add(_TapMenuRecognizer);
            openShareableImages.GestureRecognizers.Add(_TapMenuRecognizer);

            openAbout.GestureRecognizers.Add(_TapMenuRecognizer);
            // Contribute and Donate are buttons, so they come in through Clicked and the ExtButton
            // branch of the handler, not through the tap recognizer.
            openContribute.Clicked += SelectedMenuHandler;

            openDonate.Clicked += SelectedMenuHandler;
        }

        /// <summary>
        /// Handles every menu event, branching on the sender's runtime type: labels open content
        /// views, buttons open Contribute or the donate page, containers open the profile or expand
        /// a section, and the search image or entry runs a search.
        /// </summary>
        private void SelectedMenuHandler(object sender, EventArgs e)
        {
            // The cast to View in the first branch gives the whole conditional chain one tuple
            // type, so the different view classes can share it. Each branch creates its view only
            // when the field is null and then reuses it. Any other label, such as latestMenu,
            // falls through to the latest view with an empty title.
            if (sender is ExtLabel menu)
            {
                (View view, string title) = (menu == devotionals) ? (((View)(_DevotionalView ?? (_DevotionalView = new NewsView(Constants.DevotionalsCategories))), "Devotionals")) :
                                            (menu == openInTheNews) ? ((_InTheNews ?? (_InTheNews = new NewsView(Constants.InTheNewsCategories)), "In The News")) :
                                            (menu == openEntertainment) ? ((_Entertainment ?? (_Entertainment = new NewsView(Constants.EntertainmentCategories)), "Entertainment")) :

                                            (menu == openFaith) ? ((_Faith ?? (_Faith = new SubcategoryView("FAITH", Constants.FaithSubcategories)), "Faith")) :
                                            (menu == openRelationships) ? ((_Relationships ?? (_Relationships = new SubcategoryView("RELATIONSHIPS", Constants.RelationshipsSubcategories)), "Relationships")) :
                                            (menu == openEverydayLiving) ? ((_EverydayLiving ?? (_EverydayLiving = new SubcategoryView($"EVERYDAY\tLIVING", Constants.EveerydayLivingSubcategories)), "Everyday Living")) :
                                            (menu == openWorld) ? ((_World ?? (_World = new SubcategoryView("WORLD", Constants.WorldSubcategories)), "World")) :

                                            (menu == openFaithdrivenStory) ? ((_FaithdrivenStories ?? (_FaithdrivenStories = new NewsView(Constants.FaithdrivenStoriesCategories)), "Faith-driven Stories")) :
                                            (menu == openEditorsPick) ? ((_EditorsPick ?? (_EditorsPick = new NewsView(Constants.EditorsPickCategories)), "Editor's Picks")) :
                                            (menu == openOpinions) ? ((_Opinions ?? (_Opinions = new NewsView(Constants.OpinionsCategories)), "Opinions")) :
                                            (menu == openAskYmi) ? ((_AskYmi ?? (_AskYmi = new NewsView(Constants.AskDortanexCategories)), "Ask YMI")) :

                                            (menu == openProjects) ? ((_TheWorksView ?? (_TheWorksView = new TheWorksView()), "Art Projects")) :
                                            (menu == openLockscreens) ? ((_LockscreenView ?? (_LockscreenView = new LockscreensView(Constants.LockScreensCategories)), "Lockscreens")) :
                                            (menu == openShareableImages) ? ((_ShareableImageView ?? (_ShareableImageView = new ShareableImagesView(Constants.ShareableImagesCategories)), "Shareable Images")) :

                                            (menu == openAbout) ? ((_AboutView ?? (_AboutView = new AboutView()), "About")) :

                                             ((_LatestView ?? (_LatestView = new LatestView()), string.Empty));

                ChangeLayout(view, title);
            }
            else if (sender is ExtButton button)
            {
                // Contribute is cached like the label views and shown with an empty title.
                if (button.Equals(openContribute))
                    ChangeLayout(_ContributeView ?? (_ContributeView = new ContributeView()), "");

                else if (button.Equals(openDonate))
                {
                    // The browser call is not awaited, so the page-tracking call below runs
                    // without waiting for the browser to open.
                    Xamarin.Essentials.Browser.OpenAsync(new Uri("https://ministry.example/donate"));

                    App.FirebaseAnalytic.TrackPage("LANDING_PAGE - DONATE");
                }
            }
            else if (sender is StackLayout container)
            {
                if (container.Equals(openProfile))
                {
                    // Only a logged-in user reaches the profile; otherwise an alert is shown and
                    // the layout stays as it is.
                    if (App.Current.IsLogin)
                        ChangeLayout(ProfileView, string.Empty);
                    else
                    {
                        UserDialogs.Instance.AlertAsync("You need to login first to see or edit profile.");
                    };
                }
                else if (container.Equals(expandTrending))
                    ExpandMenu(trendingLabel, trendingArrow, trendingMenu);
                else if (container.Equals(expandTopics))
                    ExpandMenu(topicsLabel, topicsArrow, topicsMenu);
                else if (container.Equals(expandFeatures))
                    ExpandMenu(featuresLabel, featuresArrow, featuresMenu);
                else if (container.Equals(expandArt))
                    ExpandMenu(artLabel, artArrow, artMenu);
            }
            else if (sender is Image imgView && imgView.Equals(searchButton))
                searchNews();
            else if (sender is Entry entryView && entryView.Equals(SearchEntry))
                searchNews();

            // Shared by the search image tap and the entry's Completed event, so both behave the
            // same.
            void searchNews()
            {
                if (String.IsNullOrWhiteSpace(SearchEntry.Text))
                    App.HomePage.DisplayAlert("Error", "Please enter a search term", "OK");
                else
                {
                    // If a search page is already on top of the navigation stack, it reruns the
                    // search in place instead of pushing another page.
                    if (App.Current.MainPage is NavigationPage navigationPage && navigationPage.CurrentPage is SearchPage searchPage)
                        searchPage.Search(SearchEntry.Text);
                    else
                        Navigation.PushAsync(new SearchPage(SearchEntry.Text));

                    // The menu is hidden only after a non-blank search; a blank term leaves it
                    // open behind the error alert.
                    HideWithoutAnimations();
                }
            }
        }

        /// <summary>
        /// Reads the visibility before flipping it. For example, an open section (visible) gets a
        /// white label and a down arrow and is then hidden, while a closed one gets the hex F05A22
        /// label and an up arrow and is then shown.
        /// </summary>
        private void ExpandMenu(ExtLabel menu, Image expandImage, StackLayout subMenu)
        {
            menu.TextColor = subMenu.IsVisible ? Color.White : Color.FromHex("F05A22");
            expandImage.Source = subMenu.IsVisible ? "arrow_down_expand" : "arrow_up_collapse";

            subMenu.IsVisible = !subMenu.IsVisible;
        }

        /// <summary>
        /// isBack marks a call made while going back, which skips the same-view check and the
        /// back-stack pushes.
        /// </summary>
        public void ChangeLayout(View view, string title, bool isBack = false)
        {
            // When leaving a view bound to ProfileViewModel, its user is saved on the main thread.
            // The save is not awaited, so the new view appears before the save ends.
            if (PrevView.BindingContext is ProfileViewModel profileViewModelBack)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await profileViewModelBack.Save();
                });
            }

            // These reloads run for the incoming view before the same-view check below, so they
            // happen even when the method then returns early.
            if (view is ProfileView profileView)
            {
                if (App.Current.IsLogin)
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await profileView.ReloadUser();
                    });
            }
            else if (view is ProfileDetailView profileDetailView)
            {
                if (App.Current.IsLogin)
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await profileDetailView.ReloadUser();
                    });
            }
            else if (view.BindingContext is LatestViewModel latestViewModel)
            {
                // Any view whose binding context is a LatestViewModel fetches posts with the
                // argument 10 and always gets an empty title, whatever the caller passed.
                latestViewModel.GetPosts(10);
                title = "";
            }
            else if (view is ContributeView contributeView)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await contributeView.ReloadUser();
                });
            }
            else if (view is AboutView aboutView)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await aboutView.ReloadUser();
                });
            }

            // The menu is hidden before the early return, so tapping the section already on screen
            // still closes the menu.
            App.HomePage.HideMenu();

            if (!isBack)
            {
                // Any ProfileView replacing any ProfileView counts as the same view. Returning
                // here skips the content swap, PrevView update, event and tracking.
                if ((PrevView is ProfileView && view is ProfileView) || PrevView == view)     // Ignore same view
                    return;
                else
                {
                    // Seeding an empty stack with the latest view gives the first forward
                    // navigation a way back home.
                    if (_BackstackHelper.IsEmpty())
                        _BackstackHelper.AddToBackStack(title, _LatestView);

                    // Apart from that seed, only profile views are pushed here; other sections
                    // replace the content without adding a back entry.
                    if (view is ProfileView || view is ProfileDetailView) //open profile back to here
                        _BackstackHelper.AddToBackStack(title, view);
                }
            }
            else
            {
                // While going back, a latest view being left has its loading cancelled.
                if (PrevView is LatestView latestView)
                {
                    latestView.CancelLoading();
                }
            }


            PrevView = view;
            // Clearing before adding keeps exactly one content view in the root layout.
            MainPage.RootLayout.Children.Clear();
            MainPage.RootLayout.Children.Add(view);
            MainPage.NavBar.SetTitle(title);

            // The back button is only shown here, never hidden; an empty stack just leaves the nav
            // bar as it is.
            if (!_BackstackHelper.IsEmpty())
                MainPage.NavBar.ShowBackButton();

            // Raised with a null sender; subscribers get the new view as the event argument.
            LayoutChangedEvent?.Invoke(null, view);

            SendAnalytic(view);
        }

        private void SendAnalytic(View currentView)
        {
            // Matches by comparison with the cached fields, so views with no branch here, such as
            // topics, features, profile and search, send no page-tracking call.
            if (currentView.Equals(_LatestView))
                App.FirebaseAnalytic.TrackPage("HOMEPAGE");

            else if (currentView.Equals(_DevotionalView))
                App.FirebaseAnalytic.TrackPage("ARCHIVE_PAGE - WRITINGS - DEVOTIONALS");

            else if (currentView.Equals(_InTheNews))
                App.FirebaseAnalytic.TrackPage("ARCHIVE_PAGE - WRITINGS - IN_THE_NEWS");

            else if (currentView.Equals(_Entertainment))
                App.FirebaseAnalytic.TrackPage("ARCHIVE_PAGE - WRITINGS - ENTERTAINMENT");

            else if (currentView.Equals(_AboutView))
                App.FirebaseAnalytic.TrackPage("LANDING_PAGE - ABOUT");

            else if (currentView.Equals(_ContributeView))
                App.FirebaseAnalytic.TrackPage("LANDING_PAGE - CONTRIBUTE");

            else if (currentView.Equals(_TheWorksView))
                App.FirebaseAnalytic.TrackPage("ARCHIVE_PAGE - ART - ART_PROJECTS");

            else if (currentView.Equals(_LockscreenView))
                App.FirebaseAnalytic.TrackPage("ARCHIVE_PAGE - ART - LOCKSCREENS");

            else if (currentView.Equals(_ShareableImageView))
                App.FirebaseAnalytic.TrackPage("ARCHIVE_PAGE - ART - SHAREABLE_IMAGES");
        }
    }
}
