/*
 * Creates a Label in the Lato Semibold font, named by family on iOS and by a file#family reference
 * on Android; other platforms keep the default font.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class SemiBoldLabel: Label
    {
        public SemiBoldLabel()
        {
            if(Device.RuntimePlatform == "iOS")
            {
                FontFamily = "Lato-Semibold";
            }
            else if(Device.RuntimePlatform == "Android")
            {
                FontFamily = "Lato-Semibold.ttf#Lato-Semibold";
            }
        }
    }
}
