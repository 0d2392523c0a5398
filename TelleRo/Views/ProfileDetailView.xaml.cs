/*
 * Shows and edits the signed-in user's profile through a view model that the view creates itself
 * and binds to. The constructor wires the cancel button to the home page's back handling, and a
 * tap on the reset-password label to an analytics event followed by navigation. The gender and
 * birthday handlers open dialogs and write the chosen values back to the view model.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TelleRo.Controls;
using TelleRo.Models;
using TelleRo.ViewModels;
using Xamarin.Forms;

namespace TelleRo.Views
{
    public partial class ProfileDetailView : ContentView
    {
        readonly ProfileDetailViewModel _ViewModel = new ProfileDetailViewModel();

        public ProfileDetailView()
        {
			InitializeComponent();
			BindingContext = _ViewModel;
			// Back navigation is handed to the home page rather than handled by this view.
			cancelButton.Clicked += (b, e) => App.HomePage.BackButtonPressed();
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                App.FirebaseAnalytic.TrackEvent(EventName.PROFILE, EventKey.USER_ACTION, "RESET_PASSWORD_CLICK");
                App.HomePage.Navigation.PushAsync(new ResetPasswordPage());
            };
            resetPassword.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Callers await this to know when the view model's country data has been regenerated.
        /// </summary>
        public async Task ReloadUser()
        {
            await _ViewModel.GenerateCountries();
        }

        async void OnGenderTapped(object sender, EventArgs args)
		{
			// Taps are ignored while autocomplete suggestions are showing, so no dialog opens over
			// them.
			if (AutoComplete.IsSuggestionsVisible)
			{
				return;
			}

			string[] genders = new string[] { "Male", "Female" };
			string answer = await UserDialogs.Instance.ActionSheetAsync("Gender", "Cancel", null, null, genders);
			// A Cancel answer leaves the current gender unchanged.
			if (answer.Equals("Cancel", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}
            _ViewModel.Gender = answer;
		}

        async void OnBirthdayTapped(object sender, EventArgs args)
        {
            if (AutoComplete.IsSuggestionsVisible)
            {
                return;
            }

            DatePromptConfig datePromptConfig = new DatePromptConfig();
            datePromptConfig.CancelText = "Cancel";
            datePromptConfig.OkText = "OK";
            // MaximumDate rules out a future birthday, and SelectedDate opens the picker on the
            // stored value.
            datePromptConfig.MaximumDate = DateTime.Now;
            datePromptConfig.SelectedDate = _ViewModel.BirthDate;

            var result = await UserDialogs.Instance.DatePromptAsync(datePromptConfig);

            // The birth date changes only when the prompt is confirmed with OK.
            if (result.Ok)
            {
                _ViewModel.BirthDate = result.SelectedDate;
            }
        }
	}
}
