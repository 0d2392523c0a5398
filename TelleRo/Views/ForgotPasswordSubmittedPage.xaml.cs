/*
 * Page with a button that lets the user continue to the home page as a guest.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordSubmittedPage :ContentPage
    {
        public ForgotPasswordSubmittedPage()
        {
            InitializeComponent();

			contAsGuest.Clicked += (b, e) =>
			{
				// Replacing MainPage drops the current navigation stack, so Back cannot return
				// here.
				Application.Current.MainPage = new NavigationPage(App.HomePage)
				{
					BarTextColor = Color.White
				};
			};
        }
    }
}
