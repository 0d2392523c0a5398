/*
 * Runs the password change as two remote steps. After the local checks in ValidateInput pass, the
 * old password is tried with LoginService.Login and the stored email. Only a true result leads to
 * UserService.ChangePassword with the new password. The email is read from secure storage in the
 * constructor only when App.Current.IsLogin is set, and stays null otherwise. A loading dialog
 * covers both calls and is hidden before any alert.
 */
using System;
using System.Text;
using System.Windows.Input;
using Acr.UserDialogs;
using TelleRo.Helpers;
using TelleRo.Services;
using Plugin.SecureStorage;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    /// <summary>
    /// Changes the signed-in user's password after checking old, new and confirmation entries
    /// locally and the old password against the account.
    /// </summary>
    public class ResetPasswordViewModel : BaseViewModel
    {
        private string _Email;
        private string _OldPassword;
        private string _NewPassword;
        private string _ConfirmPassword;
        private ICommand _ChangePasswordCommand;
        /// <summary>
        /// Created once per view model and reused for every change attempt.
        /// </summary>
        private readonly UserService _UserService = new UserService();

        public ResetPasswordViewModel()
        {
            if (App.Current.IsLogin)
            {
                // Read only once, at construction, so a later sign-in is not picked up by this
                // instance.
                Email = Plugin.SecureStorage.CrossSecureStorage.Current.GetValue("user_email", null);
            }
        }
        #region METHOD

        (bool, string) ValidateInput()
        {
            // Each message starts with "- " and sits on its own line, so several failures read as
            // a list in the alert.
            var sb = new StringBuilder();
            bool isValid = true;

            if (string.IsNullOrWhiteSpace(_OldPassword))
            {
                sb.AppendLine("- Old Password can not empty");
                isValid = false;
            }

            // When the new password is blank, the sameness and confirmation checks are skipped, so
            // only the blank-field lines are reported.
            if (string.IsNullOrWhiteSpace(_NewPassword))
            {
                sb.AppendLine("- New Password can not empty");
                isValid = false;
            }
            else
            {
                // Only the new password is sent to the service; the old one is checked here for
                // being non-blank and different, and against the account before the change.
                if (_NewPassword.Equals(_OldPassword, StringComparison.Ordinal))
                {
                    // Example: old "abc", new "abc" and confirm "abc" give only this line, since
                    // the confirmation matches.
                    sb.AppendLine("- Old Password must not match with New Password");
                    isValid = false;
                }
                if (string.IsNullOrWhiteSpace(_ConfirmPassword))
                {
                    sb.AppendLine("- Confirm Password must match with New Password");
                    isValid = false;
                }
                else if (!_ConfirmPassword.Equals(_NewPassword, StringComparison.Ordinal))
                {
                    sb.AppendLine("- Confirm Password must match with New Password");
                    isValid = false;
                }
            }


            return (isValid, sb.ToString());
        }

        #endregion


        #region PROPERTY

        public string Email
        {
            get => _Email;
            set => SetProperty(ref _Email, value);
        }

        public string OldPassword
        {
            get => _OldPassword;
            set => SetProperty(ref _OldPassword, value);
        }

        public string NewPassword
        {
            get => _NewPassword;
            set => SetProperty(ref _NewPassword, value);
        }

        public string ConfirmPassword
        {
            get => _ConfirmPassword;
            set => SetProperty(ref _ConfirmPassword, value);
        }
        #endregion


        #region COMMAND
        public ICommand ChangePasswordCommand => _ChangePasswordCommand = _ChangePasswordCommand ?? new Command(async () =>
        {
            var (isInputValid, message) = ValidateInput();
            if (isInputValid)
            {
                UserDialogs.Instance.ShowLoading("Please Wait...");
                // The old password must sign the account in before the new one is sent.
                bool isOldPasswordValid;
                try
                {
                    // Any exception from the login call is treated the same as a false result.
                    isOldPasswordValid = await new LoginService().Login(_Email, _OldPassword);
                }
                catch (Exception)
                {
                    isOldPasswordValid = false;
                }
                // Loading is hidden before the alert, and the command returns here, so
                // ChangePassword is never reached without a verified old password.
                if (!isOldPasswordValid)
                {
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync("- Old Password is incorrect", "Error", "OK");
                    return;
                }
                string passwordReset = await _UserService.ChangePassword(_NewPassword);
                UserDialogs.Instance.HideLoading();

                // A null or blank result from ChangePassword counts as failure; any other result
                // ends the command with no further dialog.
                if (string.IsNullOrWhiteSpace(passwordReset))
                {
                    await UserDialogs.Instance.AlertAsync("Change password failed", "Error", "OK");
                }
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(message, "Error", "OK");
            }
        });

        #endregion
    }
}
