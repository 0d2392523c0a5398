/*
 * Shows a detail view of shareable news images. The constructor builds a view model from the item
 * list, starting index, post total and optional post id. It also installs a side menu, wires the
 * navigation bar's menu and back events, and binds the view model. Each image that finishes
 * loading is resized to the main page's width, keeping its original aspect ratio.
 */
using TelleRo.Helpers;
using TelleRo.Tables;
using TelleRo.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelleRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShareableImagesDetailPage : SlideOverKit.MenuContainerPage
    {
		ShareableImagesDetailViewModel _ShareableImagesDetailViewModel;

		DetailSideMenu _SlideMenu;

		public ShareableImagesDetailPage(ObservableRangeCollection<NewsTable> Items, int index, int totalPosts, int postId = 0)
        {

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = App.StatusBarColor;

            _ShareableImagesDetailViewModel = new ShareableImagesDetailViewModel(Items, this, index, totalPosts, postId);
            _SlideMenu = new DetailSideMenu(this);
            // Handing the menu to the base page lets the ShowMenu call from the nav bar open it.
            SlideMenu = _SlideMenu;

            NavBar.ShowMenu += () => ShowMenu();
            NavBar.BackPressed += async () => await Navigation.PopAsync();
            NavBar.ShowBackButton();
            NavBar.SetTitle("Shareable Images");

            base.BindingContext = _ShareableImagesDetailViewModel;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.SetSafeArea(this);
        }

        public void OnImageSuccessLoaded(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            var image = sender as FFImageLoading.Forms.CachedImage;

            if (image != null)
            {
                var width = e.ImageInformation.OriginalWidth;
                var height = e.ImageInformation.OriginalHeight;


                var widthDeviceUnit = App.Current.MainPage.Width;
                image.WidthRequest = widthDeviceUnit;
                // Height scales by the same factor as width: a 1080 by 720 image on a 360 unit
                // wide page gets 360 / 1080 * 720 = 240.
                image.HeightRequest = widthDeviceUnit / width * height;
            }
        }

        public void ForceReloadCarouselView(List<NewsTable> items)
        {
        }
	}
}
