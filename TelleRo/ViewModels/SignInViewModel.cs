/*
 * Signs a user in with an email and a password from a Xamarin.Forms view. LoginCommand shows a
 * loading dialog and checks the bound Email and Password with IsInputValid. Only valid input
 * reaches Login, which passes both values to LoginService. On success the command records an
 * analytics event, stores the email in secure storage, marks the app as logged in and replaces the
 * main page with a navigation page over App.HomePage. On failure or invalid input it hides the
 * dialog and shows an error alert.
 */
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Views;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Plugin.SecureStorage;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class SignInViewModel : BaseViewModel
    {
        private readonly INavigation _Navigation;        

        private readonly LoginService _LoginService = new LoginService();

        private string _Email;
        private string _Password;
        private ICommand _LoginCommand;

        public SignInViewModel(INavigation navigation)
        {
            _Navigation = navigation;
        }

        #region -- Public Properties --

        public string Email
        {
            get => _Email;
            set => SetProperty(ref _Email, value);
        }
        public string Password
        {
            get => _Password;
            set => SetProperty(ref _Password, value);
        }

        /// <summary>
        /// The command is created on first access and then reused, so every binding gets the same
        /// instance.
        /// </summary>
        public ICommand LoginCommand => _LoginCommand ?? (_LoginCommand = new Command(async () =>
        {
            // The dialog is shown before validation, so every branch below must hide it before it
            // alerts or navigates.
            UserDialogs.Instance.ShowLoading("Loading...");
            var (isInputValid, errorMessage) = IsInputValid();
            if (isInputValid)
            {
                if (await Login())
                {
                    App.FirebaseAnalytic.TrackEvent(EventName.LOGIN, EventKey.USER_RESULT, "LOGIN_WITH_EMAIL_SUCCESS");
                    // The email is written to secure storage only after a successful login.
                    CrossSecureStorage.Current.SetValue("user_email", _Email);
                    UserDialogs.Instance.HideLoading();
                    App.Current.IsLogin = true;
                    // Assigning MainPage instead of pushing a page makes the home page the new
                    // root, so the sign-in page leaves the navigation stack.
                    App.Current.MainPage = new NavigationPage(App.HomePage) { BarTextColor = Xamarin.Forms.Color.White };
                }
                else
                {
                    App.FirebaseAnalytic.TrackEvent(EventName.LOGIN, EventKey.USER_RESULT, "LOGIN_WITH_EMAIL_FAILED");
                    UserDialogs.Instance.HideLoading();
                    // Wrong credentials and a thrown service error both reach this message,
                    // because Login turns exceptions into false.
                    await UserDialogs.Instance.AlertAsync("Email or Password is incorrect","Error");
                }
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync(errorMessage, "Error");
            }
        }));

        #endregion -- Public Properties --

        #region -- Private Helpers --

        /// <summary>
        /// Collects every failing rule, one per line, instead of stopping at the first.
        /// Whitespace-only values count as blank. For example, a blank email and a blank password
        /// give "Email cannot be blank" and "Password cannot be blank" on two lines. A blank email
        /// is never passed to the format check.
        /// </summary>
        private (bool, string) IsInputValid()
        {
            var isSuccess = true;
            StringBuilder errorMessage = new StringBuilder();

            if (string.IsNullOrWhiteSpace(_Email))
            {
                errorMessage.AppendLine("Email cannot be blank");
                isSuccess = false;
            }
            else if (!ParseHelper.IsValidEmail(_Email))
            {
                errorMessage.AppendLine("Email is not valid");
                isSuccess = false;
            }

            if (string.IsNullOrWhiteSpace(_Password))
            {
                errorMessage.AppendLine("Password cannot be blank");
                isSuccess = false;
            }

            return (isSuccess, errorMessage.ToString());
        }

        /// <summary>
        /// Returns the LoginService result. Any exception is swallowed and reported as false, so
        /// the caller cannot tell a failed request from bad credentials.
        /// </summary>
        public async Task<bool> Login()
        {
            try
            {
                return await _LoginService.Login(_Email, _Password);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion -- Private Helpers --
    }
}
