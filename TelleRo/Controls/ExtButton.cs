/*
 * Button that sets a platform-specific Lato semibold font reference when built; other platforms
 * keep the default font.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class ExtButton : Button
    {
        public ExtButton()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                FontFamily = "Lato-Semibold";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                FontFamily = "Lato-Semibold.ttf#Lato-Semibold";
            }
        }
    }
}
