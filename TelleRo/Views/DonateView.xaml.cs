/*
 * Builds the donate view from compiled XAML and binds it to a view model that the view itself
 * creates.
 */
using TelleRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DonateView : ContentView
    {
        /// <summary>
        /// Each view gets its own instance, fixed for the view's lifetime.
        /// </summary>
        private readonly DonateViewModel _DonateViewModel = new DonateViewModel();
        public DonateView()
        {
            InitializeComponent();

            BindingContext = _DonateViewModel;
        }
    }
}
