/*
 * Second registration step: collects an email, a password and its confirmation. It adds the email
 * and password to the UserRegistration built by the first step, then opens the account summary
 * page with it. As in the first step, each setter copies its value into App.Current and the
 * constructor restores those values, so returning to the page keeps what was typed.
 */
using System.Windows.Input;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Views;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class RegisterSecondViewModel : BaseViewModel
    {
        /// <summary>
        /// This is the instance received from the first step; NextCommand writes into it rather
        /// than copying it.
        /// </summary>
        private UserRegistration _UserRegistration;
        private readonly INavigation _Navigation;

        public RegisterSecondViewModel(INavigation navigation, UserRegistration registration)
        {
            _UserRegistration = registration;
            _Navigation = navigation;

            Email = App.Current.Email;
            Password = App.Current.Password;
            ConfirmPassword = App.Current.ConfirmPassword;
        }

        (bool, string) IsInputValid()
        {
            bool isValid = true;
            var sb = new System.Text.StringBuilder();

            // The email checks are either-or: the ParseHelper format check runs only on a
            // non-blank value.
            if (string.IsNullOrWhiteSpace(_Email))
            {
                sb.AppendLine("Email cannot be empty");
                isValid = false;
            }
            else if (!ParseHelper.IsValidEmail(_Email))
            {
                sb.AppendLine("Email is not valid");
                isValid = false;
            }

            // The password checks stop at the first failure, so at most one password line is
            // added. A blank confirmation gives the same mismatch message as a differing one. The
            // comparison is ordinal, so "Pass1" and "pass1" do not match.
            if (string.IsNullOrWhiteSpace(_Password))
            {
                sb.AppendLine("Password cannot be blank");
                isValid = false;
            }
            else if (string.IsNullOrWhiteSpace(_ConfirmPassword))
            {
                sb.AppendLine("Passwords do not match");
                isValid = false;
            }
            else if (!_Password.Equals(_ConfirmPassword, System.StringComparison.Ordinal))
            {
                sb.AppendLine("Passwords do not match");
                isValid = false;
            }

            return (isValid, sb.ToString());
        }


        #region VARIABLE

        private string _Email;
        private string _Password;
        private string _ConfirmPassword;

        #endregion

        #region PROPERTY

        public string Email
        {
            get => _Email;
            set
            {
                // Unlike the first step, the field is set here before App.Current.
                SetProperty(ref _Email, value);
                App.Current.Email = value;
            }
        }

        public string Password
        {
            get => _Password;
            set
            {
                SetProperty(ref _Password, value);
                App.Current.Password = value;
            }
        }

        public string ConfirmPassword
        {
            get => _ConfirmPassword;
            set
            {
                SetProperty(ref _ConfirmPassword, value);
                App.Current.ConfirmPassword = value;
            }
        }

        #endregion

        #region COMMAND

        private ICommand _NextCommand;

        public ICommand NextCommand => _NextCommand = _NextCommand ?? new Command(async () =>
        {
            var (isInputValid, message) = IsInputValid();
            if (isInputValid)
            {
                // The confirmation is not copied into the registration; it stays only in
                // App.Current.
                _UserRegistration.Email = _Email;
                _UserRegistration.Password = _Password;
                App.FirebaseAnalytic.TrackEvent(EventName.REGISTER, EventKey.USER_ACTION, "REGISTER_PROCESS_2_CLICK");
                // The summary page receives the registration holding the data from both steps.
                await _Navigation.PushModalAsync(new AccountSummaryRegisterPage(_UserRegistration));
            }
            else
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(message, "Error", "OK");
            }
        });

        #endregion
    }
}
