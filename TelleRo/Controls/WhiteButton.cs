/*
 * Builds a solid white ExtButton with square corners and orange text in Lato Semibold, naming the
 * font by family on iOS and by file#family on Android; other platforms keep the default font.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class WhiteButton: ExtButton
    {
        public WhiteButton()
        {
            BackgroundColor = Color.White;
            CornerRadius = 0;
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
