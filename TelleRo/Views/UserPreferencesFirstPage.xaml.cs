/*
 * Code-behind for a preferences page: it binds a new view model built from the page's navigation,
 * and clears the selection of the category list and any child list after a tap, so the tapped row
 * does not stay selected.
 */
using TelleRo.Controls;
using TelleRo.ViewModels;
using Xamarin.Forms;

namespace TelleRo.Views
{
    public partial class UserPreferencesFirstPage : ContentPage
    {
        public UserPreferencesFirstPage()
        {
            InitializeComponent();
            UserPreferencesFirstPageViewModel viewModel = new UserPreferencesFirstPageViewModel(this.Navigation);
            BindingContext = viewModel;
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs args)
        {
            CategoriesList.SelectedItem = null;
        }
        private void ChildrenItemTapped(object sender, ItemTappedEventArgs args)
        {
            // The "as" cast yields null when the sender is not an ExtListView, so the reset is
            // then skipped.
            var childListView = sender as ExtListView;

            if (childListView != null)
            {
                childListView.SelectedItem = null;
            }
        }
    }
}
