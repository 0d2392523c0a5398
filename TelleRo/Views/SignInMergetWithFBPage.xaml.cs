/*
 * Modal page wiring two buttons: back pops this page off the modal stack, and the guest button
 * pushes a ContinueAsGuestPromptPage above it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelleRo.Services;
using Library;

namespace TelleRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SignInMergetWithFBPage : ContentPage
	{
		public SignInMergetWithFBPage()
		{
			// This must run before the handlers are attached, because it assigns backButton and
			// contAsGuestButton from the XAML.
			InitializeComponent();
			backButton.Clicked += (b, e) =>
			{
				Navigation.PopModalAsync();
			};
			contAsGuestButton.Clicked += (b, e) =>
			{
				Navigation.PushModalAsync(new ContinueAsGuestPromptPage());
			};
		}
	}
}
