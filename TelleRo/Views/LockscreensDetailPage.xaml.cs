/*
 * Shows a set of news items as lockscreen images, one at a time, with a custom nav bar and a
 * slide-out side menu. The constructor builds the view model at the requested index and wires the
 * nav bar. OnAppearing then reports the current item to analytics. OnImageSuccess sizes each
 * loaded image to the height left on screen.
 */
using System;
using System.Linq;
using FFImageLoading.Forms;
using TelleRo.Helpers;
using TelleRo.Tables;
using TelleRo.ViewModels;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LockscreensDetailPage : MenuContainerPage
    {
        private LockscreensDetailViewModel LockscreensDetailViewModel;
        private DetailSideMenu _SlideMenu;
        private int _PostId;
        public LockscreensDetailPage(ObservableRangeCollection<NewsTable> items, int index, int totalPost, int postId = 0)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            this.BackgroundColor = App.StatusBarColor;

            LockscreensDetailViewModel = new LockscreensDetailViewModel(this, items, totalPost, postId)
            {
                CurrentPosition = index
            };
            // Kept so OnAppearing can tell how the page was opened.
            _PostId = postId;

            _SlideMenu = new DetailSideMenu(this);
            this.SlideMenu = _SlideMenu;

            NavBar.ShowMenu = () => this.ShowMenu();
            NavBar.BackPressed = async () => await Navigation.PopAsync();
            NavBar.ShowBackButton();
            NavBar.SetTitle("Lockscreens");

            this.BindingContext = LockscreensDetailViewModel;

            MainPage.IsLockscreen = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.SetSafeArea(this);

            // Indexing Items at CurrentPosition would throw on an empty list, so tracking is
            // skipped then.
            if (LockscreensDetailViewModel.Items.Any())
            {
                // postId defaults to 0, so 0 is reported as direct and any other id as push
                // notifications.
                string option = _PostId == 0 ? "direct" : "push notifications";
                string page = ParseHelper.ToAnalyticLink(LockscreensDetailViewModel.Items[LockscreensDetailViewModel.CurrentPosition].Link);
                App.FirebaseAnalytic.TrackPage(page, option);
            }
        }

        public void OnImageSuccess(object sender, CachedImageEvents.SuccessEventArgs e)
        {
            if(sender is CachedImage image)
            {
                var width = e.ImageInformation.OriginalWidth;
                var height = e.ImageInformation.OriginalHeight;

                var screenWidth = App.Current.MainPage.Width;
                // Available height is the page height minus the download button and nav bar.
                var screenHeight = App.Current.MainPage.Height - DownloadButton.Height - NavBar.Height;

                // Scales width by the same factor as height to keep the aspect ratio: a 1000x2000
                // image with 800 available gives width 400.
                image.WidthRequest = screenHeight / height * width;
                image.HeightRequest = screenHeight;
				CarouselView.HeightRequest = screenHeight;
			}
        }
    }
}
