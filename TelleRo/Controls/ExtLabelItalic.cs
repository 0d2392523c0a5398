/*
 * Label that sets a platform-specific Lato italic font reference when built; other platforms keep
 * the default font.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class ExtLabelItalic : Label
    {
        public ExtLabelItalic()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                FontFamily = "Lato-Italic";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                FontFamily = "Lato-Italic.ttf#Lato-Italic";
            }
        }
    }
}
