/*
 * A label that uses the Lato medium font, with the font name written in the form each platform
 * expects.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class MediumLabel : Label
    {
        public MediumLabel()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                FontFamily = "Lato-Medium";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                // Android looks fonts up as "file#family"; on platforms other than iOS and Android
                // the default font stays.
                FontFamily = "Lato-Medium.ttf#Lato-Medium";
            }
        }
    }
}
