/*
 * Shows the About/contact page: the constructor attaches a side menu, sets up the custom nav bar
 * and binds the page to a contact view model. While the page is visible, it listens for the top
 * image loading so it can resize it, and it logs a page view. Callers can refresh the user data
 * through the view model.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using TelleRo.ViewModels;
using TelleRo.Controls;
using FFImageLoading.Forms;
using SlideOverKit;

namespace TelleRo.Views
{
    public partial class AboutContactView : MenuContainerPage
    {
        readonly ContactUsViewModel _ContactUsViewModel;

        DetailSideMenu _SlideMenu;

        public AboutContactView()
        {
            _ContactUsViewModel = new ContactUsViewModel();
            _SlideMenu = new DetailSideMenu(this);
            base.SlideMenu = this._SlideMenu;

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            NavBar.ShowMenu = base.ShowMenu;
            NavBar.BackPressed = async () => { await Navigation.PopAsync(); };
            NavBar.ShowBackButton();
            NavBar.SetTitle("About");
            BindingContext = _ContactUsViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing here and unsubscribing in OnDisappearing keeps exactly one handler
            // attached, however often the page reappears.
            TopImage.Success += OnImageSuccess;
            App.FirebaseAnalytic.TrackPage("LANDING_PAGE - CONTACT_US", null);
        }

        protected override void OnDisappearing()
        {
            TopImage.Success -= OnImageSuccess;
            base.OnDisappearing();
        }

        private void OnImageSuccess(object sender, CachedImageEvents.SuccessEventArgs e)
        {
            int originalWidth = e.ImageInformation.OriginalWidth;
            int originalHeight = e.ImageInformation.OriginalHeight;

            double width = App.Current.MainPage.Width;
            TopImage.WidthRequest = width;
            // Keeps the image's aspect ratio at full page width; since width is a double the
            // division stays fractional. For example, width 360 with a 1200×600 image gives 360 /
            // 1200 * 600 = 180.
            TopImage.HeightRequest = width / originalWidth * originalHeight;
        }

        /// <summary>
        /// Lets code outside the page refresh the bound user data; it finishes when the view
        /// model's GetUser finishes.
        /// </summary>
        public async Task ReloadUser()
        {
            await _ContactUsViewModel.GetUser();
        }
    }
}
