/*
 * Runs Facebook and Apple sign-in from the first screen. Each path gets an identity from the
 * provider, passes a token or user id to the login service, and reads back a tuple of success,
 * new-account and conflict flags. Success sets IsLogin and replaces the main page with a
 * navigation page rooted at the home page. A conflict pushes the merge sign-in page modally with
 * the provider's email, and any other result shows an alert. Both paths share one progress dialog
 * field through ShowLoading and HideLoading, and each ends in a finally block that hides it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Library.Models;
using GARBEVEL.Library.Services;
using TelleRo.Exceptions;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Views;
using Plugin.SecureStorage;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    /// <summary>
    /// Offers Facebook and Apple sign-in; a conflicting account opens the merge sign-in page with
    /// the provider's email.
    /// </summary>
    public class SignInOptionViewModel : BaseViewModel
    {
        private readonly LoginService _LoginService;
        private readonly FacebookLoginService _FbLoginService;
        private readonly IAppleSignInService _AppleSignInService;
        /// <summary>
        /// Null whenever no dialog is held; ShowLoading creates it and HideLoading sets it back to
        /// null.
        /// </summary>
        private IProgressDialog _Loading;
        private readonly INavigation _Navigation;

        /// <summary>
        /// Services are resolved once here, so both login methods use the instances fetched at
        /// construction time.
        /// </summary>
        public SignInOptionViewModel(INavigation navigation)
        {
            this._Navigation = navigation;
            _LoginService = new LoginService();
            _FbLoginService = DependencyService.Get<FacebookLoginService>();
            _AppleSignInService = DependencyService.Get<IAppleSignInService>();
        }

        private void ShowLoading()
        {
            // One progress dialog is reused and shown only if it is not already showing;
            // HideLoading disposes it, so the next call creates a new one.
            if (_Loading == null)
            {
                _Loading = UserDialogs.Instance.Loading("Loading...", null, null, true);
            }
            if (!_Loading.IsShowing)
            {
                _Loading.Show();
            }
        }

        /// <summary>
        /// Does nothing when no dialog is held, so a second call has no effect, as when the
        /// Facebook catch block and then finally both call it.
        /// </summary>
        public void HideLoading()
        {
            if (_Loading != null)
            {
                _Loading.Hide();
                _Loading.Dispose();
                _Loading = null;
            }
        }

        /// <summary>
        /// An auto-property with a private setter, so changes are not raised through SetProperty;
        /// only LoginApple writes it.
        /// </summary>
        public bool IsFetchingUser { get; private set; }
        /// <summary>
        /// A new Command is built on every read of this property, unlike the cached commands in the
        /// other view models.
        /// </summary>
        public ICommand LoginFacebookCommand => new Command(LoginFacebook);

        /// <summary>
        /// async void, so exceptions cannot reach the caller; everything is handled inside the try,
        /// catch and finally here.
        /// </summary>
        private async void LoginFacebook()
        {
            try
            {
                App.FirebaseAnalytic.TrackEvent(EventName.FIRST_SCREEN, 
                    EventKey.USER_ACTION, "FACEBOOK_LOGIN_CLICK");
                LoggingService.Instance.LogWithCurrentMethodName(null, "Clicked login button");
                var facebookProfile = await this._FbLoginService
                    .LoginAsync(CancellationToken.None);
                // Loading starts only after the Facebook dialog returns, so it does not cover the
                // provider's own UI.
                ShowLoading();
                // Only the Facebook token goes to the login service; the profile's email is kept
                // for secure storage on success or for the merge page on conflict.
                var (isSuccess, isNewAccount, hasConflicted) = await _LoginService.FacebookLogin(facebookProfile.Token);
                if (isSuccess)
                {
                    App.FirebaseAnalytic.TrackEvent(EventName.LOGIN,
                        EventKey.USER_RESULT, "FACEBOOK_LOGIN_SUCCESS");
                    LoggingService.Instance.LogWithCurrentMethodName(new Dictionary<string, string>
                    {
                        { "LoginResponse", "Succses" },
                    }, "LoginFacebook");
                    // Only the Facebook path saves the email; the Apple path sets IsLogin without
                    // saving one.
                    CrossSecureStorage.Current.SetValue("user_email", facebookProfile.Profile.Email);
                    App.Current.IsLogin = true;
                    App.Current.MainPage = new NavigationPage(App.HomePage)
                    {
                        BarTextColor = Color.White,
                    };
                    return;
                }
                LoggingService.Instance.LogWithCurrentMethodName(new Dictionary<string, string>
                {
                    { "LoginResponse", hasConflicted ? "Conflict": "Not conflict" },
                });
                // With no success and a conflict, the merge page gets the Facebook email so the
                // user can sign in to the existing account with a password.
                if (hasConflicted)
                {
                    await this._Navigation.PushModalAsync(new SignInMergeAccountPage(facebookProfile.Profile.Email));
                    return;
                }
                // The alert task is not awaited, so finally hides the loading dialog right away
                // while the alert is still on screen.
                UserDialogs.Instance.AlertAsync("Login with Facebook failed", "Error", "OK");

            }
            catch (Exception ex)
            {
                // A cancelled Facebook login is only logged, with no alert; finally still hides
                // the loading dialog.
                if (ex is TaskCanceledException)
                {
                    LoggingService.Instance.LogWithCurrentMethodName(new Dictionary<string, string>
                    {
                        { "Payload1", "Login facebook cancelled" },
                    });
                    return;
                }
                LoggingService.Instance.LogWithCurrentMethodName(new Dictionary<string, string>
                {
                    { "Payload1", ex.ToString() },
                });
                this.HideLoading();
                UserDialogs.Instance.AlertAsync("Login with Facebook failed", "Error", "OK");
            }
            finally
            {
                this.HideLoading();
            }
        }

        public ICommand LoginAppleCommand => new Command(LoginApple);

        private async void LoginApple()
        {
            try
            {
                // Loading is shown before the Apple sheet, unlike Facebook; IsFetchingUser turns
                // true only after the Apple sign-in returns.
                ShowLoading();
                IsFetchingUser = false;
                App.FirebaseAnalytic.TrackEvent(EventName.FIRST_SCREEN, 
                    EventKey.USER_ACTION, "APPLE_LOGIN_CLICK");
                LoggingService.Instance.LogWithCurrentMethodName(null, "Clicked login button");
                var account = await _AppleSignInService.SignInAsync();
                IsFetchingUser = true;
                // Only the Apple user id goes to the login service; account.Email is used only for
                // the merge page when there is a conflict.
                var (isSuccess, isNewAccount, hasConflicted) = await _LoginService.AppleLogin(account.UserId);
                if (isSuccess)
                {
                    App.FirebaseAnalytic.TrackEvent(EventName.LOGIN,
                        EventKey.USER_RESULT, "APPLE_LOGIN_SUCCESS");
                    LoggingService.Instance.LogWithCurrentMethodName(new Dictionary<string, string>
                    {
                        { "LoginResponse", "Succses" },
                    }, "LoginApple");
                    App.Current.IsLogin = true;
                    App.Current.MainPage = new NavigationPage(App.HomePage)
                    {
                        BarTextColor = Color.White,
                    };
                    return;
                }
                LoggingService.Instance.LogWithCurrentMethodName(new Dictionary<string, string>
                {
                    { "LoginResponse", hasConflicted ? "Conflict": "Not conflict" },
                });
                if (hasConflicted)
                {
                    await this._Navigation.PushModalAsync(new SignInMergeAccountPage(account.Email));
                    return;
                }
                // Not awaited, like the Facebook failure alert, so the dialog is hidden in finally
                // while the alert shows.
                UserDialogs.Instance.AlertAsync("Sign in with Apple failed", "Error", "OK");
            }      
            catch (InvalidOperationException ex)
            {
                // InvalidOperationException and AuthException show their own message; any other
                // exception falls into the empty catch below with no alert, and only finally runs
                // after it.
                UserDialogs.Instance.AlertAsync(ex.Message, "Error", "OK");
            }
            catch (AuthException ex)
            {
                UserDialogs.Instance.AlertAsync(ex.Message, "Error", "OK");
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Runs after the early returns too, so a success that has already replaced
                // MainPage still hides and disposes the dialog.
                this.HideLoading();
            }
        }
    }
}
