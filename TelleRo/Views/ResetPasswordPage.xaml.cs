/*
 * Builds the reset-password screen: it hides the system navigation bar, attaches a slide-out side
 * menu, binds the view model, and wires the custom nav bar's menu and back buttons.
 */
using SlideOverKit;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelleRo.ViewModels;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPage : MenuContainerPage
    {
        private DetailSideMenu _SlideMenu;
        ResetPasswordViewModel _ViewModel;
        public ResetPasswordPage()
        {
            _ViewModel = new ResetPasswordViewModel();
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _SlideMenu = new DetailSideMenu(this);
            base.SlideMenu = _SlideMenu;
            this.BindingContext = _ViewModel;

            NavBar.ShowMenu = ShowMenu;
            // Back pops this page off the navigation stack with animation.
            NavBar.BackPressed = async () =>
            {
                await Navigation.PopAsync(true);
            };
            NavBar.ShowBackButton();
            NavBar.SetTitle("");
        }
    }
}
