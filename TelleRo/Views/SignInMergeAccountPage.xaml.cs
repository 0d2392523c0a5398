/*
 * Binds the page to a view model built from the given email, then wires a forgot-password tap to
 * open a modal page and the back button to close one.
 */
using TelleRo.ViewModels;
using TelleRo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInMergeAccountPage : ContentPage
    {
        readonly SignInMergeAccountViewModel _ViewModel;

        public SignInMergeAccountPage(string email)
        {
            InitializeComponent();
            _ViewModel = new SignInMergeAccountViewModel(email);
            // Bindings declared in the XAML resolve against this view model from here on.
            BindingContext = _ViewModel;

            var forgotPasswordTgr = new TapGestureRecognizer();
            forgotPasswordTgr.Tapped += (s, e) =>
            {
                Navigation.PushModalAsync(new ForgotPasswordPage());
            };
            forgotPassword.GestureRecognizers.Add(forgotPasswordTgr);

            backButton.Clicked += (b, e) =>
            {
                Navigation.PopModalAsync();
            };
        }
    }
}
