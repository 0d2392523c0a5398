/*
 * Builds its own ProfileViewModel from the view's Navigation and binds to it; callers refresh the
 * user by awaiting ReloadUser, which hands back the view model's GetUser task. Tap handlers reset
 * the tapped list's selection and background.
 */
using TelleRo.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileView : ContentView
    {
        private readonly ProfileViewModel _ViewModel;

        public ProfileView()
        {
            InitializeComponent();

            _ViewModel = new ProfileViewModel(Navigation);

            BindingContext = _ViewModel;
        }

        /// <summary>
        /// The returned task completes when the view model's GetUser completes, so callers can
        /// await the reload.
        /// </summary>
        public Task ReloadUser()
        {
            return _ViewModel.GetUser();
        }

        void OnItemTapped(object sender, ItemTappedEventArgs args)
        {
            CategoriesList.BackgroundColor = Color.Transparent;
            CategoriesList.SelectedItem = null;
        }

        void ChildrenItemTapped(object sender, ItemTappedEventArgs args)
        {
            // Taps from senders that are not an ExtListView are ignored.
            var listView = sender as Controls.ExtListView;
            if (listView != null)
            {
                listView.BackgroundColor = Color.Transparent;
                listView.SelectedItem = null;
            }
        }

        void OnProfilePictureFinishedLoading(object sender, CachedImageEvents.FinishEventArgs args)
        {

        }
    }
}
