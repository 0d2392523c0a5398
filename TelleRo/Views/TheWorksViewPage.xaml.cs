/*
 * Shows a detail page of works for a news item, with a custom nav bar and a slide-out side menu.
 * The constructor binds a view model built from the page and the news item, then calls
 * GetWorksByAuthor with 10. When a cached image finishes loading, that image and the grid named
 * CarouselGrid are resized to the page width at the image's aspect ratio.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

using TelleRo.Tables;
using TelleRo.ViewModels;
using TelleRo.Controls;

using SlideOverKit;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TheWorksViewPage : MenuContainerPage
    {
        readonly TheWorksDetailViewModel TheWorksDetailViewModel;
        DetailSideMenu _SlideMenu;
        public TheWorksViewPage(NewsTable news)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = App.StatusBarColor;
            
            // Sidemenu
            _SlideMenu = new DetailSideMenu(this);
            // The base page class takes the menu through its SlideMenu property.
            this.SlideMenu = _SlideMenu;

            // Binding
            TheWorksDetailViewModel = new TheWorksDetailViewModel(this, news);
            BindingContext = TheWorksDetailViewModel;

            // Init NavBar
            NavBar.ShowMenu = ShowMenu;
            NavBar.BackPressed = async () =>
            {
                await Navigation.PopAsync();
            };
            NavBar.ShowBackButton();
            NavBar.SetTitle("The Works");

            TheWorksDetailViewModel.GetWorksByAuthor(10);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.SetSafeArea(this);
        }
        public void OnImageSuccessLoaded(object sender, FFImageLoading.Forms.CachedImageEvents.SuccessEventArgs e)
        {
            var image = sender as CachedImage;

            if (image != null)
            {
                var w = e.ImageInformation.OriginalWidth;
                var h = e.ImageInformation.OriginalHeight;
                // A missing or zero size falls back to 512 by 512, so the height equals the width
                // and no division by zero occurs.
                if (w <= 0 || h <= 0) { w = h = 512; }

                var pageWidth = App.Current.MainPage.Width;

                image.WidthRequest = pageWidth;
                // The height keeps the image's aspect ratio: with a page width of 400 and an 800
                // by 600 image, 400 / 800 * 600 gives 300.
                image.HeightRequest = ( (pageWidth) / w  ) * h;
                // The grid named CarouselGrid, not the carousel control, takes the image height so
                // the page follows the cover.
                CarouselGrid.HeightRequest = image.HeightRequest;
            }
        }
    }
}
