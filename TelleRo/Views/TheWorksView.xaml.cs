/*
 * Builds the view, binds it to a view model created from Constants.TheWorksCategories, then asks
 * that model to load posts.
 */
using TelleRo.Helpers;
using TelleRo.ViewModels;
using Xamarin.Forms;
namespace TelleRo.Views
{
    public partial class TheWorksView : ContentView
    {
        private readonly TheWorksViewModel _TheWorksViewModel;
        public TheWorksView()
        {
            InitializeComponent();
            _TheWorksViewModel = new TheWorksViewModel(Constants.TheWorksCategories);
            BindingContext = _TheWorksViewModel;
            // Called after BindingContext is set, so the bindings already target this model.
            _TheWorksViewModel.GetPosts();
        }
    }
}
