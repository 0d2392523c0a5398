/*
 * Entry styled for a dark background, with a transparent fill, centered white text and
 * placeholder, and a platform-specific Lato regular font.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class ExtEntry : Entry
    {
		/// <summary>
		/// Defaults to transparent, but the constructor sets white on each new instance; the shown
		/// code only stores the value for whatever reads BorderColor.
		/// </summary>
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create("BorderColor", typeof(Color), typeof(ExtEntry), Color.Transparent);
        public ExtEntry()
        {
            BackgroundColor = Color.Transparent;
            BorderColor = Color.White;
            HorizontalTextAlignment = TextAlignment.Center;
            PlaceholderColor = Color.White;
            TextColor = Color.White;

            if (Device.RuntimePlatform == Device.iOS)
            {
                FontFamily = "Lato-Regular";
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                FontFamily = "Lato-Regular.ttf#Lato-Regular";
            }
        }

		public Color BorderColor 
		{
			get { return (Color)GetValue(BorderColorProperty); }
			set { SetValue(BorderColorProperty, value); }
		}
    }
}
