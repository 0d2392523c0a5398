/*
 * Shows search results for a word on a dark page with a slide-out side menu and a custom nav bar.
 * The constructor builds the view model, menu and post service from the search word. OnAppearing
 * runs the search only while the view model reports it undone, and Search lets a caller rerun it
 * with new text. Tapping a post converts it and opens its detail page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelleRo.ViewModels;
using SlideOverKit;
using TelleRo.Services;
using TelleRo.Models;
using TelleRo.Tables;
using TelleRo.Helpers;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : MenuContainerPage
    {
        readonly SearchViewModel _ViewModel;
        readonly DetailSideMenu _SlideMenu;
        readonly PostService _PostService;

        public SearchPage(string searchWord)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            BackgroundColor = Color.FromHex("#232323");

            _ViewModel = new SearchViewModel(searchWord);
            BindingContext = _ViewModel;

            _SlideMenu = new DetailSideMenu(this, searchWord);
            SlideMenu = _SlideMenu;

            _PostService = new PostService();

            NavBar.ShowMenu = () => ShowMenu();
            NavBar.BackPressed = async () =>
            {
                await Navigation.PopAsync();
            };
            NavBar.ShowBackButton();
            NavBar.SetTitle("Search Results");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Skips re-searching when the page reappears, for example after returning from a
            // detail page.
            if (!_ViewModel.IsSearchDone)
            {
                await _ViewModel.Search();
            }

            App.FirebaseAnalytic.TrackPage("SEARCH_RESULT_PAGE");
        }

        public async System.Threading.Tasks.Task Search(string searchText)
        {
            _ViewModel.SetSearchText(searchText);
            await _ViewModel.Search();
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var post = e.Item as Post;
            if (post != null)
            {
                NewsTable news = _PostService.ToNewsTable(post);
                bool withOverlay = false;
                // The loop does not stop early, so one matching category among several is enough
                // to turn the overlay on.
                foreach (var category in post.CategoryList)
                {
                    if (category.TermId.ToString() == Constants.TheWorksCategories)
                    {
                        withOverlay = true;
                    }
                }
                await Navigation.PushAsync(new NewsDetailPage(news, withOverlay));
            }

            // Clearing the selection removes the highlight, so the same row can be tapped again.
            if (sender is ListView lv)
                lv.SelectedItem = null;
        }
    }
}
