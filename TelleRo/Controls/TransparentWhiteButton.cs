/*
 * Builds a transparent ExtButton with a white border, white text, square corners and Lato
 * Semibold. iOS gets a 1.5 border and Android a 3 border, and other platforms keep the default
 * width and font.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class TransparentWhiteButton: ExtButton
    {
        public TransparentWhiteButton()
        {
            BackgroundColor = Color.Transparent;
            BorderColor = Color.White;
            if (Device.RuntimePlatform == "iOS")
            {
                BorderWidth = 1.5;
                FontFamily = "Lato-Semibold";
            }
            else if (Device.RuntimePlatform == "Android")
            {
                BorderWidth = 3;
                FontFamily = "Lato-Semibold.ttf#Lato-Semibold";
            }

            CornerRadius = 0;
            TextColor = Color.White;
        }
    }
}
