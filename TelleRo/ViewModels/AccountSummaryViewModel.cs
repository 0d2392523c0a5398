/*
 * Lets a user check their entered registration data and then either submit it or go back to edit
 * it. RegisterCommand shows a loading overlay and calls the login service. On success it updates
 * the profile, stores the email in secure storage, clears the registration cache and opens the
 * first preferences page. On failure the second tuple item picks the alert text, and the summary
 * page is popped. An exception is logged and alerted, and the page stays where it is. Every
 * outcome hides the overlay and sends an analytics result event.
 */
using Acr.UserDialogs;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Views;
using Plugin.SecureStorage;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class AccountSummaryViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplied by the hosting page. Used for every modal push and pop here.
        /// </summary>
        private readonly INavigation _Navigation;

        private UserRegistration _User;

        private ICommand _RegisterCommand;

        private ICommand _EditCommand;

        private readonly LoginService _LoginService = new LoginService();

        private readonly UserService _UserService = new UserService();

        /// <summary>
        /// The registration object is the one submitted later by RegisterCommand and updated in
        /// UpdateProfile.
        /// </summary>
        public AccountSummaryViewModel(INavigation navigation, UserRegistration registration)
        {
            _Navigation = navigation;
            User = registration;
        }

        public UserRegistration User
        {
            get => _User;
            set => SetProperty(ref _User, value);
        }

        public ICommand RegisterCommand => _RegisterCommand ?? (_RegisterCommand = new Command(async () =>
                                               {
                                                   try
                                                   {
                                                       App.FirebaseAnalytic.TrackEvent(EventName.REGISTER, EventKey.USER_ACTION, "REGISTER_CLICK");
                                                       UserDialogs.Instance.ShowLoading("Loading...");
                                                       var registerResult = await _LoginService.Register(_User);
                                                       // Item1 is the success flag. In the failure branch,
                                                       // Item2 chooses between the "already registered"
                                                       // message and the generic one.
                                                       if (registerResult.Item1)
                                                       {
                                                           // The profile is updated from the same registration
                                                           // data right after the account is created. The
                                                           // second argument is an empty string.
                                                           await _UserService.UpdateProfile(_User, "");
                                                           // The overlay is hidden only after the profile
                                                           // update finishes, so it covers both service calls.
                                                           UserDialogs.Instance.HideLoading();
                                                           // AboutViewModel.GetUser later reads the email from
                                                           // this key to show it.
                                                           CrossSecureStorage.Current.SetValue("user_email", _User.Email);
                                                           App.Current.ClearRegistrationCache();
                                                           App.FirebaseAnalytic.TrackEvent(EventName.REGISTER, EventKey.USER_RESULT, "REGISTER_SUCCESS");
                                                           // The preferences page opens modally on top of the
                                                           // summary page.
                                                           await _Navigation.PushModalAsync(new UserPreferencesFirstPage());
                                                       }
                                                       else
                                                       {
                                                           UserDialogs.Instance.HideLoading();

                                                           if (registerResult.Item2)
                                                           {
                                                               App.FirebaseAnalytic.TrackEvent(EventName.REGISTER, EventKey.USER_RESULT, "REGISTER_FAILED");
                                                               await UserDialogs.Instance.AlertAsync("Email address has been registered", "Error", "OK");
                                                               // Popping the modal returns the user to the previous
                                                               // registration page.
                                                               await _Navigation.PopModalAsync();
                                                           }
                                                           else
                                                           {
                                                               App.FirebaseAnalytic.TrackEvent(EventName.REGISTER, EventKey.USER_RESULT, "REGISTER_FAILED");
                                                               await UserDialogs.Instance.AlertAsync("Submit failed", "Error", "OK");
                                                               await _Navigation.PopModalAsync();
                                                           }
                                                       }
                                                   }
                                                   catch (Exception e)
                                                   {
                                                       // An exception can happen after ShowLoading, so the
                                                       // overlay is hidden here as well. Otherwise it would
                                                       // stay on screen.
                                                       UserDialogs.Instance.HideLoading();

                                                       LoggingService.Instance.LogWithCurrentMethodName(new Dictionary<string, string>()
                                                       {
                                                           {"Payload1", e.ToString()}
                                                       });

                                                       // Unlike the handled failures above, this path does
                                                       // not pop the page, so the user stays on the
                                                       // summary.
                                                       await UserDialogs.Instance.AlertAsync("Submit failed", "Error", "OK");
                                                       App.FirebaseAnalytic.TrackEvent(EventName.REGISTER, EventKey.USER_RESULT, "REGISTER_FAILED");
                                                   }
                                               }));

        public ICommand EditCommand => _EditCommand ?? (_EditCommand = new Command(async () =>
                                           {
                                               // Only records the back action and closes the
                                               // summary modal. No data is changed.
                                               App.FirebaseAnalytic.TrackEvent(EventName.REGISTER, EventKey.USER_ACTION, "BACK_BUTTON_3_CLICK");
                                               await _Navigation.PopModalAsync();
                                           }));
    }
}
