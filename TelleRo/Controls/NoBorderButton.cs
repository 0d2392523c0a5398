/*
 * A button with a transparent border that uses the Lato semibold font, with the name written per
 * platform.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class NoBorderButton : Button
    {
        public NoBorderButton()
        {
            // This is set on every platform; only the font depends on the platform branch.
            BorderColor = Color.Transparent;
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
