/*
 * An ExtButton styled as a square-cornered orange button with white text.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class OrangeButton : ExtButton
    {
        public OrangeButton()
        {
            BackgroundColor = Color.FromHex("f05a22");
            CornerRadius = 0;
            TextColor = Color.White;
        }
    }
}
