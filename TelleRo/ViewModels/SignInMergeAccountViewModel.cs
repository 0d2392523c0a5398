/*
 * Signs the user in with a given email and a typed password. On success it stores the email, marks
 * the app as logged in and sets a navigation page over the home page as the new root.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using TelleRo.Services;
using Plugin.SecureStorage;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class SignInMergeAccountViewModel : BaseViewModel
    {
        private string _Email;
        private string _Password;
        private readonly LoginService _LoginService = new LoginService();
        private ICommand _LoginCommand;

        public SignInMergeAccountViewModel(string email)
        {
            Email = email;
        }

        public string Email
        {
            get { return _Email; }
            set { SetProperty(ref _Email, value); }
        }
        public string Password
        {
            get { return _Password; }
            set { SetProperty(ref _Password, value); }
        }

        /// <summary>
        /// Any exception becomes false, so a service failure shows the same incorrect-credentials
        /// alert as a wrong password.
        /// </summary>
        private async Task<bool> Login()
        {
            try
            {
                return await _LoginService.Login(_Email, _Password);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public ICommand LoginCommand => _LoginCommand ?? (_LoginCommand = new Command(async() =>
        {
            UserDialogs.Instance.ShowLoading("Loading...");
            // A blank or whitespace-only password is rejected before the login service is called,
            // and the loading dialog is hidden first.
            if (string.IsNullOrWhiteSpace(_Password))
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync("Password cannot empty","Error", "OK");
                return;
            }
            if (await Login())
            {
                UserDialogs.Instance.HideLoading();
                // The email is kept in secure storage under "user_email" before the root page is
                // replaced.
                CrossSecureStorage.Current.SetValue("user_email", _Email);
                App.Current.IsLogin = true;
                App.Current.MainPage = new NavigationPage(App.HomePage)
                {
                    BarTextColor = Color.White,
                };
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                await UserDialogs.Instance.AlertAsync("Email or Password is incorrect","Error", "OK");
            }
        }));
    }
}
