/*
 * Builds the home screen as a two-row grid, with a shared navigation bar on top and a stack layout
 * below that starts out holding a LatestView. A slide-out side menu changes that content area, and
 * the page subscribes to its LayoutChangedEvent to show or hide the back button and to reload the
 * latest view. A back-stack helper records views. Each back press pops it and asks the side menu
 * to show the popped view, or falls back to the default behaviour once the stack is empty.
 */
using System;
using System.Linq;
using SlideOverKit;
using Xamarin.Forms;
using TelleRo.Views;
using TelleRo.ViewModels;
using TelleRo.Services;
using TelleRo.Helpers;
using TelleRo.Controls;
using Com.OneSignal;

namespace TelleRo
{
    public class MainPage : MenuContainerPage
    {
        /// <summary>
        /// Static, so other code can reach the content area, and each new MainPage replaces it.
        /// </summary>
        public static StackLayout RootLayout;
        /// <summary>
        /// Created once and shared by every MainPage; each constructor overwrites its ShowMenu and
        /// BackPressed handlers.
        /// </summary>
        public static NavigationControl NavBar = new NavigationControl();
        public MasterSideMenu SideMenu;

        private readonly Backstackhelper _BackstackHelper;
        private readonly LatestView _LatestView;
        private readonly UserService _UserService;

        public static bool IsTopic;
        public static bool IsLockscreen;

        public MainPage()
        {
            _BackstackHelper = new Backstackhelper();
            _LatestView = new LatestView();
            _UserService = new UserService();

            NavigationPage.SetHasNavigationBar(this, false);
            NavBar.HideBackButton();
            NavBar.ShowMenu = ShowMenu;
            // The bool that OnBackButtonPressed returns is discarded here.
            NavBar.BackPressed = () => { OnBackButtonPressed(); };

            NavBar.HeightRequest = 50;
            BackgroundColor = Color.FromHex("#232323");

            RootLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            RootLayout.Children.Add(_LatestView);

            var CONTROLS = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0
            };

            //Calculate Height NavBar
            int HeightNavbar = 50;
            // Gives 90 on iOS when the device model contains "iPhone X", 70 on other iOS devices
            // and 50 elsewhere.
            if (Device.RuntimePlatform == "iOS" && App.iOSDeviceModel.Contains("iPhone X"))
                HeightNavbar = 90;
            else if (Device.RuntimePlatform == "iOS")
                HeightNavbar = 70;
            CONTROLS.RowDefinitions.Add(new RowDefinition { Height = new GridLength(HeightNavbar) });

            // The star row takes all the height left after the navigation bar row.
            CONTROLS.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });


            // Added with no position, so it lands in row 0, column 0.
            CONTROLS.Children.Add(NavBar);
            CONTROLS.Children.Add(RootLayout, 0, 1);
            Content = CONTROLS;

            SideMenu = new MasterSideMenu(_BackstackHelper, _LatestView);
            this.SlideMenu = SideMenu;

            // Seeds the back stack with the home view under an empty title.
            _BackstackHelper.AddToBackStack("", _LatestView);

            App.FirebaseAnalytic.TrackPage("HOMEPAGE");
        }

        public void MoveFromDetail(string title, View view)
        {
            // Only when the stack is empty, re-seeds it with the latest view rather than the view
            // passed in.
            if (_BackstackHelper.IsEmpty())
                _BackstackHelper.AddToBackStack(title, _LatestView);
            NavBar.SetTitle(title);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            App.SetSafeArea(this, new Thickness());

            var viewModel = new MenuViewModel();
            SideMenu.BindingContext = viewModel;
            viewModel.SearchWord = App.SearchWord;

            // Added on each appearance and removed in OnDisappearing, so handlers do not pile up.
            SideMenu.LayoutChangedEvent += OnLayoutChanged;
            // The first child decides the state: a LatestView hides the back button and reloads
            // its followed items, while any other view shows it, and a NewsView also has its
            // header invalidated.
            if (RootLayout.Children.FirstOrDefault() is LatestView LatestView)
            {
                NavBar.HideBackButton();
                await LatestView.ReloadFollowing();
            }
            else
            {
                NavBar.ShowBackButton();
                if (RootLayout.Children.FirstOrDefault() is NewsView NewsView)
                {
                    NewsView.InvalidateHeader();
                }
            }

            if (App.Current.IsLogin)
            {
                // Because of ConfigureAwait(false), the rest may run off the UI thread; any
                // failure is swallowed and leaves CategoryIdFollowed unchanged.
                try
                {
                    //get category followers
                    var user = await _UserService.GetCurrentUser(false).ConfigureAwait(false);
                    if (user != null)
                    {
                        App.Current.CategoryIdFollowed = ParseHelper.ParseFollowCategory(user.UserId);
                    }
                }
                catch (Exception)
                {
                    //Do nothing
                }
            }
            else
            {
                // Guests get their OneSignal tags deleted.
                OneSignal.Current.DeleteTags(ParseHelper.ParseTags());
            }

        }

        protected override void OnDisappearing()
        {
            SideMenu.LayoutChangedEvent -= OnLayoutChanged;
            base.OnDisappearing();
        }

        private async void OnLayoutChanged(object sender, View e)
        {
            // Same rule as in OnAppearing, minus the NewsView header step.
            if (e is LatestView LatestView)
            {
                NavBar.HideBackButton();
                await LatestView.ReloadFollowing();
            }
            else
            {
                NavBar.ShowBackButton();
            }
        }

        public void BackButtonPressed()
        {
            OnBackButtonPressed();
        }

        protected override bool OnBackButtonPressed()
        {
            // Sent on every back press, before the stack is checked.
            MessagingCenter.Send(this, "BackPressed");

            if (_BackstackHelper.IsEmpty())
            {
                return base.OnBackButtonPressed();
            }
            // Returning true marks the press as handled, so the platform does not leave the page.
            CustomView customView = _BackstackHelper.PopBackstack();
            SideMenu.ChangeLayout(customView.View, string.Empty, true);
            return true;

        }
    }
}
