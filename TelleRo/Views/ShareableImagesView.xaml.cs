/*
 * Builds a content view that hides the navigation bar, creates its view model from the view's
 * navigation and the given id, binds to it, and requests posts.
 */
using TelleRo.Models;
using TelleRo.ViewModels;
using Xamarin.Forms;

namespace TelleRo.Views
{
	public partial class ShareableImagesView : ContentView
	{
		private ShareableImagesViewModel ShareableImagesViewModel { get; set; }
		public ShareableImagesView(string id)
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			ShareableImagesViewModel = new ShareableImagesViewModel(Navigation, id);
			// The binding context is set before GetPosts runs, so the bindings are attached to the
			// view model before posts are requested.
			BindingContext = ShareableImagesViewModel;
			ShareableImagesViewModel.GetPosts(10);
		}
	}
}
