/*
 * Builds the first sign-in choice screen. It hides the navigation bar, adjusts buttons per
 * platform and binds a view model built with this page's navigation. Each button logs an analytics
 * event and then opens either the sign-in page or the guest prompt as a modal. Each time the page
 * appears, it hides the loading state unless a user fetch is running, and keeps only the side
 * safe-area insets as padding.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using TelleRo.ViewModels;
using TelleRo.Models;

namespace TelleRo.Views
{
    public partial class SignInOptionPage : ContentPage
    {
        private readonly SignInOptionViewModel _ViewModel;

        public SignInOptionPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);

            if (Device.RuntimePlatform == Device.Android)
            {
                contAsGuestButton.CornerRadius = 1;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                loginAppleButton.IsVisible = false;
            }

            // The view model receives this page's navigation so it can move between pages itself.
            _ViewModel = new SignInOptionViewModel(this.Navigation);
            BindingContext = _ViewModel;

            loginOrRegisterButton.Clicked += delegate
            {
                App.FirebaseAnalytic.TrackEvent(EventName.FIRST_SCREEN, EventKey.USER_ACTION, "LOGIN_OR_REGISTER_CLICK");

                var signInPage = new SignInPage();
                // The push is not awaited, so the handler returns before the modal finishes
                // opening.
                Navigation.PushModalAsync(signInPage);
            };

            contAsGuestButton.Clicked += delegate
            {
                App.FirebaseAnalytic.TrackEvent(EventName.FIRST_SCREEN, EventKey.USER_ACTION, "CONTINUE_GUEST_CLICK");

                var continueAsGuestPromptPage = new ContinueAsGuestPromptPage();
                Navigation.PushModalAsync(continueAsGuestPromptPage);
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // While a user fetch is in progress, the loading state stays visible.
            if (!_ViewModel.IsFetchingUser)
            {
                _ViewModel?.HideLoading();
            }

            var thickness = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<iOS>());
            // Top and bottom are zeroed so only side insets pad the page; for example, insets of
            // 0,44,0,34 (left, top, right, bottom) become padding 0,0,0,0.
            thickness.Top = 0;
            thickness.Bottom = 0;
            this.Padding = thickness;

            App.FirebaseAnalytic.TrackPage("FIRST_LOGIN_SCREEN", null);
        }
    }
}
