/*
 * Shows an about screen bound to one view model, logs an analytics event when the contact button
 * is clicked, and stretches the top image to the main page's width with its aspect ratio kept once
 * it loads. ReloadUser refreshes that same bound view model.
 */
using System;
using System.Threading.Tasks;
using TelleRo.Models;
using TelleRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : ContentView
    {
        AboutViewModel _AboutViewModel = new AboutViewModel();
        public AboutView()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            contactButton.Clicked += (b, e) => {
                App.FirebaseAnalytic.TrackEvent(
                    EventName.ABOUT,
                    EventKey.USER_ACTION,
                    "CONTACT_US_CLICK"
                    );
            };

            // Binds the same instance that ReloadUser refreshes.
            this.BindingContext = _AboutViewModel;

            TopImage.Success += (object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e) =>
            {
                var widthImage = e.ImageInformation.OriginalWidth;
                var heightImage = e.ImageInformation.OriginalHeight;

                var widthPage = Application.Current.MainPage.Width;

                TopImage.WidthRequest = widthPage;
                // Height keeps the aspect ratio: a 1000x500 image on a 400-wide page gets height
                // 400 / 1000 * 500 = 200.
                TopImage.HeightRequest = widthPage / widthImage * heightImage;
            };
        }

        public async Task ReloadUser()
        {
            await _AboutViewModel.GetUser();
        }
    }
}
