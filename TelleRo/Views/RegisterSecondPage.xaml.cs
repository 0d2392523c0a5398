/*
 * Second registration step, whose view model gets the registration passed in and serves as binding
 * context; the back button logs an analytics event and closes the modal.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using TelleRo.ViewModels;
using TelleRo.Models;


namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterSecondPage : ContentPage
    {

        private readonly RegisterSecondViewModel _ViewModel;
        public RegisterSecondPage(UserRegistration registration)
        {
            InitializeComponent();
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            // The view model receives this page's Navigation, so it can move between pages itself.
            _ViewModel = new RegisterSecondViewModel(Navigation, registration);
            BindingContext = _ViewModel;

            backButton.Clicked += delegate
            {
                App.FirebaseAnalytic.TrackEvent(EventName.REGISTER, EventKey.USER_ACTION, "BACK_BUTTON_2_CLICK");
                // Closes the page through the modal stack, so this page is expected to be shown
                // modally.
                Navigation.PopModalAsync();
            };
        }
    }
}
