/*
 * Sets up the sign-in screen in code: it creates a SignInViewModel with the page's navigation and
 * binds it as the data source. It also wires the back button to close this modal page, and hooks
 * taps on the forgot-password and create-account elements, which log an analytics event and open
 * the matching page modally.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelleRo.ViewModels;
using TelleRo.Helpers;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInPage : ContentPage
    {
        private readonly SignInViewModel _ViewModel = null;
        public SignInPage()
        {
            InitializeComponent();
            Title = "SignInPage";
            // The view model gets this page's Navigation, so it can move between pages on its own.
            _ViewModel = new SignInViewModel(Navigation);
            BindingContext = _ViewModel;

            backButton.Clicked +=  (s, e) => {
                Navigation.PopModalAsync();
            };

            var forgotPasswordTapGest = new TapGestureRecognizer();
            forgotPasswordTapGest.Tapped += (s, e) => {
				App.FirebaseAnalytic.TrackEvent(Models.EventName.LOGIN, Models.EventKey.USER_ACTION, "FORGOT_PASSWORD_CLICK");
                Navigation.PushModalAsync(new ForgotPasswordPage());
            };
            forgotPassword.GestureRecognizers.Add(forgotPasswordTapGest);

            var registerAccountTapGest = new TapGestureRecognizer();
            registerAccountTapGest.Tapped += (s, e) =>
            {
				App.FirebaseAnalytic.TrackEvent(Models.EventName.LOGIN, Models.EventKey.USER_ACTION, "REGISTER_CLICK");
                // Runs before RegisterFirstPage is pushed, so the registration flow opens only
                // after the cache is cleared.
                App.Current.ClearRegistrationCache();
                Navigation.PushModalAsync(new RegisterFirstPage());
            };
            createAccount.GestureRecognizers.Add(registerAccountTapGest);
        }
    }
}
