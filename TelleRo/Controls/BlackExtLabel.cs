/*
 * Label whose constructor picks the Lato Regular font for each platform; Android names it as the
 * font file name, then '#', then the family name.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class BlackExtLabel: Label
    {
        public BlackExtLabel()
        {
            switch(Device.RuntimePlatform)
            {
                case "iOS":
                    FontFamily = "Lato-Regular";
                    break;
                case "Android":
                    FontFamily = "Lato-Regular.ttf#Lato-Regular";
                    break;
                default:
                    break;
            }
        }
    }
}
