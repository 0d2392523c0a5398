/*
 * Shows a page for a given user registration by building its view model from the page's navigation
 * and that registration, then binding the view model.
 */
using TelleRo.Models;
using TelleRo.ViewModels;
using Xamarin.Forms;

namespace TelleRo.Views
{
    public partial class AccountSummaryRegisterPage : ContentPage
    {
	    private readonly AccountSummaryViewModel _ViewModel;
        public AccountSummaryRegisterPage(UserRegistration registration)
        {
            InitializeComponent();

            // The view model receives this page's Navigation so it can move between pages on its
            // own.
            _ViewModel = new AccountSummaryViewModel(Navigation, registration);
            BindingContext = _ViewModel;
        }
    }
}
