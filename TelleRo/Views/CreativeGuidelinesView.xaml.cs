/*
 * Shows the creative guidelines view model behind a custom navigation bar and a slide-out side
 * menu, and sizes its top image to the page width once the image loads. The constructor sets up
 * the menu, bar and binding context. OnAppearing and OnDisappearing attach and detach the image
 * and back-button handlers as a pair, and both back paths pop the navigation stack.
 */
using System;
using FFImageLoading.Forms;
using TelleRo.Models;
using TelleRo.ViewModels;
using SlideOverKit;
using Xamarin.Forms;

namespace TelleRo.Views
{
    public partial class CreativeGuidelinesView : MenuContainerPage
    {
        private readonly CreativeGuidelinesViewModel _CreativeGuidelinesViewModel;
        private readonly DetailSideMenu _SlideMenu;

        public CreativeGuidelinesView()
        {
            _CreativeGuidelinesViewModel = new CreativeGuidelinesViewModel();

            _SlideMenu = new DetailSideMenu(this);
            SlideMenu = _SlideMenu;

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            NavBar.ShowMenu = ShowMenu;
            NavBar.BackPressed = async () =>
            {
                await Navigation.PopAsync();
            };

            NavBar.ShowBackButton();
            NavBar.SetTitle("");

            BindingContext = _CreativeGuidelinesViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // These handlers are removed in OnDisappearing, so each appearance adds only one
            // subscription.
            TopImage.Success += OnImageSuccess;
            BackButton.Clicked += GoBack;

            App.FirebaseAnalytic.TrackPage("LANDING_PAGE - REQUIREMENTS_FOR_ART");
        }

        protected override void OnDisappearing()
        {
            TopImage.Success -= OnImageSuccess;
            BackButton.Clicked -= GoBack;

            base.OnDisappearing();
        }

        private void OnImageSuccess(object sender, CachedImageEvents.SuccessEventArgs e)
        {
            int w = e.ImageInformation.OriginalWidth;
            int h = e.ImageInformation.OriginalHeight;

            double pageWidth = App.Current.MainPage.Width;

            TopImage.WidthRequest = pageWidth;
            // Keeps the image's aspect ratio. For example, an 800x400 image on a 360-wide page
            // gets 360 / 800 * 400 = 180. The double page width makes the division fractional.
            TopImage.HeightRequest = (pageWidth / w) * h;
        }

        private async void GoBack(object sender, EventArgs e)
        {
            App.FirebaseAnalytic.TrackEvent(EventName.CONTRIBUTE, EventKey.USER_ACTION, "REQUIREMENTS_ART_BACK_CLICK");
            await Navigation.PopAsync();
        }
    }
}
