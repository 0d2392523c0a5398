/*
 * Lists three looks for an Apple sign-in button: black, white, and white with an outline.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public enum AppleSignInButtonStyle
    {
        Black,
        White,
        WhiteOutline
    }
}
