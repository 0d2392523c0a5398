/*
 * Entry that sets the Lato font for each platform and adds a bindable border color.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class BorderlessEntry: Entry
    {
        public BorderlessEntry()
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

        /// <summary>
        /// Transparent by default, so no border color shows until one is set through this bindable
        /// property.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ExtEntry), Color.Transparent);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
    }
}
