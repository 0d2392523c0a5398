/*
 * Builds an outlined ExtButton with a transparent fill, square corners, and orange border and text
 * in Lato Semibold. The border width and the font reference depend on the platform, and platforms
 * other than iOS and Android keep the default width and font.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class TransparentOrangeButton: ExtButton
    {
        public TransparentOrangeButton()
        {
            BackgroundColor = Color.Transparent;
            // The border and the text use the same hex colour, so change both together to keep the
            // button consistent.
            BorderColor = Color.FromHex("F05A22");
            CornerRadius = 0;

            if (Device.RuntimePlatform == "iOS")
            {
                BorderWidth = 1;
            }
            else if (Device.RuntimePlatform == "Android")
            {
                BorderWidth = 1.5;
            }

            TextColor = Color.FromHex("F05A22");

            if (Device.RuntimePlatform == "iOS")
            {
                FontFamily = "Lato-Semibold";
            }
            else if (Device.RuntimePlatform == "Android")
            {
                FontFamily = "Lato-Semibold.ttf#Lato-Semibold";
            }
        }
    }
}
