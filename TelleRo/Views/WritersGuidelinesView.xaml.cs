/*
 * Shows the writer guidelines page, bound to a new WriterGuidelinesViewModel, with a custom nav
 * bar that opens a side menu or pops back. While the page is visible it records page-view and
 * back-click analytics and scales the top image to the main page's width, keeping its aspect
 * ratio.
 */
using SlideOverKit;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelleRo.ViewModels;
using TelleRo.Models;
using Xamarin.Essentials;
using Acr.UserDialogs;
using TelleRo.Controls;
using FFImageLoading.Forms;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WritersGuidelinesView : MenuContainerPage
    {
        private readonly WriterGuidelinesViewModel _WritersGuidelinesViewModel;
       
        private readonly DetailSideMenu _SlideMenu;

        public WritersGuidelinesView()
        {
            _WritersGuidelinesViewModel = new WriterGuidelinesViewModel();
            _SlideMenu = new DetailSideMenu(this);
            SlideMenu = _SlideMenu;
            
            InitializeComponent();

            BindingContext = _WritersGuidelinesViewModel;
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            this.NavBar.ShowMenu = ShowMenu;
            this.NavBar.BackPressed = async () => {
                await this.Navigation.PopAsync(true);
            };
            this.NavBar.ShowBackButton();
            this.NavBar.SetTitle("");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.FirebaseAnalytic.TrackPage("LANDING_PAGE - REQUIREMENTS_FOR_WRITING", null);

            // Handlers are attached here and removed in OnDisappearing, so each return to the page
            // adds them once, not again on top of earlier subscriptions.
            this.TopImage.Success += OnImageSuccess;
            this.BackButton.Clicked += GoBack;
        }

        protected override void OnDisappearing()
        {
            this.TopImage.Success -= OnImageSuccess;
            this.BackButton.Clicked -= GoBack;

            base.OnDisappearing();
        }

        private void OnImageSuccess(object sender, CachedImageEvents.SuccessEventArgs e)
        {
            var ow = e.ImageInformation.OriginalWidth;
            var oh = e.ImageInformation.OriginalHeight;
            double w = Xamarin.Forms.Application.Current.MainPage.Width;
            this.TopImage.WidthRequest = w;
            // The height keeps the source aspect ratio: with a width of 360 and an original of
            // 1080x720, the height is 360 / 1080 * 720 = 240.
            this.TopImage.HeightRequest = w / ow * oh;
        }

        private async void GoBack(object sender, EventArgs e)
        {
            App.FirebaseAnalytic.TrackEvent(EventName.CONTRIBUTE, EventKey.USER_ACTION, "REQUIREMENTS_WRITER_BACK_CLICK");

            // Pops like the nav bar back action does, but logs a click event first.
            await Navigation.PopAsync(true);
        }
    }
}
