/*
 * Label that sets a platform-specific Lato regular font reference when built; other platforms keep
 * the default font.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class ExtLabel : Label
    {
        public ExtLabel()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                FontFamily = "Lato-Regular";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                FontFamily = "Lato-Regular.ttf#Lato-Regular";
            }
        }
    }
}
