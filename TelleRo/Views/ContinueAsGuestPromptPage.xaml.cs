/*
 * Modal prompt offering two routes after a user declines to sign in. Tapping the account label
 * logs an analytics event, clears the registration cache and pushes the registration page modally.
 * The guest button logs an event and replaces the app's root with a navigation page around the
 * home page, styled for iOS. The back button only pops this modal.
 */
using TelleRo.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContinueAsGuestPromptPage : ContentPage
    {
        public ContinueAsGuestPromptPage()
        {
            InitializeComponent();
            backButton.Clicked += (s, e) => { Navigation.PopModalAsync(); };
            TapGestureRecognizer gesture = new TapGestureRecognizer();
            gesture.Tapped += (s, e) =>
            {
                App.FirebaseAnalytic.TrackEvent(EventName.CONTINUE_GUEST, EventKey.USER_ACTION, "REGISTER_CLICK");
                // Cleared before the registration page is pushed, so that flow does not start from
                // cached input.
                App.Current.ClearRegistrationCache();
                Navigation.PushModalAsync(new RegisterFirstPage());
            };
            createAccount.GestureRecognizers.Add(gesture);
            contAsGuest.Clicked += (b, e) => 
            {
            	App.FirebaseAnalytic.TrackEvent(EventName.CONTINUE_GUEST, EventKey.USER_ACTION, "CONTINUE_GUEST_CLICK");
                // Replacing MainPage makes the home page the new root instead of stacking it, so
                // there is no way back to this prompt.
                Application.Current.MainPage = new NavigationPage(App.HomePage) { BarTextColor = Color.White };
                var nav = Application.Current.MainPage as NavigationPage;
                Xamarin.Forms.PlatformConfiguration.iOSSpecific.NavigationPage.SetIsNavigationBarTranslucent(nav.On<iOS>(), true);
                nav.BackgroundColor = Color.Black;
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
            var padding = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<iOS>());
            // Keeps the side and bottom safe-area insets but drops the top one, so content runs up
            // under the top inset.
            padding.Top = 0;
            this.Padding = padding;
            this.BackgroundColor = Color.FromHex("#232323");
        }
    }
}
