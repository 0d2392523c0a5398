/*
 * Code-behind for the first registration step: it creates a view model bound to this page's
 * navigation, fills its country list when the page appears, and copies gender and birthday choices
 * from native dialogs into it. The back button records an analytics event before closing the modal
 * page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TelleRo.ViewModels;
using TelleRo.NativeFeatures;
using Acr.UserDialogs;
using TelleRo.Models;
using System.Linq;
using Plugin.Connectivity;

namespace TelleRo.Views
{
    public partial class RegisterFirstPage : ContentPage
    {
        /// <summary>
        /// The constructor, OnAppearing and both tap handlers all use this one view model.
        /// </summary>
        readonly RegisterFirstViewModel _ViewModel;
        public RegisterFirstPage()
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);

            _ViewModel = new RegisterFirstViewModel(Navigation);
            BindingContext = _ViewModel;

            backButton.Clicked += (b, e) =>
            {
                App.FirebaseAnalytic.TrackEvent(EventName.REGISTER, EventKey.USER_ACTION, "BACK_BUTTON_1_CLICK");
                Navigation.PopModalAsync();
            };
        }

        protected override async void OnAppearing()
        {
            // Countries load only while the list is empty, so the page does not load them again
            // each time it reappears.
            if (!_ViewModel.Countries.Any())
            {
                await _ViewModel.GenerateCountries();
            }

            base.OnAppearing();
        }

        async void OnGenderTapped(object sender, EventArgs args)
        {
            var genders = new string[] { "Male", "Female" };

            var genderResult = await UserDialogs.Instance.ActionSheetAsync(
                "Gender",
                "Cancel",
                null,
                cancelToken: null,
                 buttons: genders);
            // The sheet returns the cancel button's label, so a match leaves Gender unchanged.
            if (genderResult.Equals("Cancel", StringComparison.OrdinalIgnoreCase))
                return;
            _ViewModel.Gender = genderResult;
        }

        async void OnBirthdayTapped(object sender, EventArgs args)
        {
            // Setting MaximumDate to the current time keeps future birthdays from being picked.
            var cfg = new DatePromptConfig
            {
                CancelText = "Cancel",
                OkText = "OK",
                MaximumDate = DateTime.Now
            };
            var promptResult = await DependencyService.Get<IPickerDialogService>().DatePromptAsync(cfg);
            // If the dialog is dismissed without OK, Birthday keeps its earlier value.
            if (promptResult.Ok)
            {
                _ViewModel.Birthday = promptResult.SelectedDate;
            }
        }
    }
}
