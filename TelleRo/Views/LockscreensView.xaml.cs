/*
 * Binds the view to a view model built from its navigation and an id, requests ten posts, then
 * flags lockscreen mode.
 */
using TelleRo.ViewModels;
using Xamarin.Forms;

namespace TelleRo.Views
{
	public partial class LockscreensView : ContentView
	{
        readonly LockscreensViewModel LockscreensViewModel;
        public LockscreensView (string id)
		{
			InitializeComponent ();
            NavigationPage.SetHasNavigationBar(this, false);

            LockscreensViewModel = new LockscreensViewModel(Navigation, id);
            BindingContext = LockscreensViewModel;
            LockscreensViewModel.GetPosts(10);
            // This is a static flag, so it is shared app-wide rather than set per view.
            MainPage.IsLockscreen = true;
        }
    }
}
