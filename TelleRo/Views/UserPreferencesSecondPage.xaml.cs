/*
 * Its continue button sets the login flag and swaps the app's root page for a navigation stack
 * that starts at the home page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelleRo.Controls;
using Rg.Plugins.Popup.Pages;
using Plugin.Connectivity;
namespace TelleRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserPreferencesSecondPage : ContentPage
	{
		public UserPreferencesSecondPage ()
		{
			InitializeComponent ();
			continueButton.Clicked += (b, e) => {
				App.Current.IsLogin = true;
				// Assigning MainPage replaces the whole root, so Back cannot return to this page.
				Application.Current.MainPage = new NavigationPage (App.HomePage){ BarTextColor = Color.White };
			};
		}
	}
}
