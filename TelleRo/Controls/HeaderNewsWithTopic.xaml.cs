/*
 * Builds a header control from its XAML and makes its background image 80 taller than the title
 * layout when the binding context changes.
 */
using FFImageLoading.Forms;
using Xamarin.Forms.Xaml;

namespace TelleRo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderNewsWithTopic
    {
        public HeaderNewsWithTopic()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // For example, a title layout 120 tall asks for an image height of 200.
            bgImage.HeightRequest = titleLayout.Height + 80;
        }
    }
}
