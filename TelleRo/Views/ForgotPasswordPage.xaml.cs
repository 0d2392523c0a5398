/*
 * Shows a full-screen dark page with no navigation bar, kept inside the iOS safe area, that closes
 * itself when its back arrow or back title is tapped.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace TelleRo.Views
{
	public partial class ForgotPasswordPage : ContentPage, IOverrideSafeAreaInsets
	{
		public ForgotPasswordPage()
		{
			InitializeComponent();

			Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

			this.BackgroundColor = Color.FromHex("#232323");

			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), true);

			// Both the arrow and its title close the page with PopModalAsync, so the page must
			// have been pushed modally.
			var tapBackButtonGesture = new TapGestureRecognizer();
			tapBackButtonGesture.Tapped += (s, e) =>
			{
				Navigation.PopModalAsync();
			};
			backButton.GestureRecognizers.Add(tapBackButtonGesture);

			var tapBackTitleGesture = new TapGestureRecognizer();
			tapBackTitleGesture.Tapped += (s, e) =>
			{
				Navigation.PopModalAsync();
			};
			backTitle.GestureRecognizers.Add(tapBackTitleGesture);
		}
	}
}
