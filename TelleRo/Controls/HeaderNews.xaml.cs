/*
 * Header view that exposes its title label and sizes its background image from the title layout's
 * height.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace TelleRo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderNews : ContentView
    {
        public SemiBoldLabel TitleLabel
        {
            get { return titleLabel; }
        }

        public HeaderNews()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Adds 80 units to the title height, so a 120-high title layout gives a 200-high
            // image.
            bgImage.HeightRequest = titleLayout.Height + 80;
        }
    }
}
