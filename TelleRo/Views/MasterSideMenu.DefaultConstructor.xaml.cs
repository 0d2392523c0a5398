/*
 * Builds the slide-out side menu view from its compiled XAML, adding no behaviour beyond that
 * setup.
 */
using SlideOverKit;
using Xamarin.Forms;
using TelleRo.Views;
using Xamarin.Forms.Xaml;
using TelleRo.ViewModels;
using Rg.Plugins.Popup.Services;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterSideMenu : SlideMenuView
    {
        public MasterSideMenu()
        {
            
            // Builds the XAML-defined content, so any use of named elements must come after this
            // call.
            InitializeComponent();
        }
    }
}
