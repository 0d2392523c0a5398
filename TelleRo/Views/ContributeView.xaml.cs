/*
 * Wires a contribution screen to its view model, opens the creative or writers guideline page with
 * an analytics event when either button is clicked, and scales the top image to the screen width.
 */
using System;
using TelleRo.Models;
using TelleRo.Views;
using TelleRo.Controls;
using TelleRo.ViewModels;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace TelleRo.Views
{
    public partial class ContributeView : ContentView
    {
        /// <summary>
        /// The same instance serves as binding context and for ReloadUser, so reloaded user data
        /// reaches the bound controls.
        /// </summary>
        readonly ContributeViewModel _ContributeViewModel = new ContributeViewModel();

        public ContributeView()
        {
            InitializeComponent();

            BindingContext = _ContributeViewModel;

            viewCreativeGuidelinesButton.Clicked += (b, e) =>
            {
                App.FirebaseAnalytic.TrackEvent(EventName.CONTRIBUTE, EventKey.USER_ACTION, "VIEW_CREATIVE_GUIDELINE");
                Navigation.PushAsync(new CreativeGuidelinesView());
            };

            viewWritersGuidelinesButton.Clicked += (b, e) =>
            {
                App.FirebaseAnalytic.TrackEvent(EventName.CONTRIBUTE, EventKey.USER_ACTION, "VIEW_WRITERS_GUIDELINE");
                Navigation.PushAsync(new WritersGuidelinesView());
            };

            TopImage.Success += (sender, e) =>
            {
                int originWidth = e.ImageInformation.OriginalWidth;
                int originHeight = e.ImageInformation.OriginalHeight;
                double screenWidth = App.Current.MainPage.Width;

                TopImage.WidthRequest = screenWidth;
                // The height keeps the image's aspect ratio; a 1000×500 image on a 400-wide page
                // gets 400 / 1000 × 500 = 200.
                TopImage.HeightRequest = screenWidth / originWidth * originHeight;
            };
        }

        /// <summary>
        /// Callers await this to refresh the user through the view model.
        /// </summary>
        public async Task ReloadUser() => await _ContributeViewModel.GetUser();
    }

}
