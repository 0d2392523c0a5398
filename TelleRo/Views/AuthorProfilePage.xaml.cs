/*
 * Shows an author's profile page. The constructor sets up the slide menu and navigation bar, then
 * binds a view model built from the author id, the earlier post id and the name. Each time the
 * page appears it loads remote data and then logs a page view with the loaded user name. Tapping a
 * news row opens its detail page.
 */
using System;
using TelleRo.ViewModels;
using TelleRo.Tables;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthorProfilePage : MenuContainerPage
    {
        private DetailSideMenu _SlideMenu;
        private readonly AuthorProfileViewModel _ViewModel;

        public AuthorProfilePage(int id, int postIdBefore, string name)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = App.StatusBarColor;

            _SlideMenu = new DetailSideMenu(this);
            // The menu holds a reference to this page, and setting SlideMenu hands it to the base
            // page.
            SlideMenu = _SlideMenu;

            NavBar.ShowMenu = ShowMenu;
            NavBar.BackPressed = async () => await Navigation.PopAsync();
            NavBar.ShowBackButton();
            NavBar.SetTitle("Author Profile");

            _ViewModel = new AuthorProfileViewModel(id, postIdBefore, name);
            BindingContext = _ViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The load is awaited first so that User.Name is read after loading finishes.
            await _ViewModel.LoadRemote(false);
            App.FirebaseAnalytic.TrackPage("AUTHOR_PROFILE_PAGE - " + _ViewModel.User.Name);
        }

        private async void GoBack()
        {
            await Navigation.PopAsync();
        }

        private void ListItemSelected(object sender, ItemTappedEventArgs args)
        {
            if (args.Item is NewsTable news)
            {
                Navigation.PushAsync(new NewsDetailPage(news, false, 0, 0));
            }

            if (sender is ListView list)
            {
                // Clearing the selection removes the highlight and lets the same row be tapped
                // again.
                list.SelectedItem = null;
            }
        }
    }
}
