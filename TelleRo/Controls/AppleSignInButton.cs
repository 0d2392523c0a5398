/*
 * A Forms button preset for Apple sign-in whose colours follow the ButtonStyle bindable.
 * ApplyStyle runs once in the constructor and again on each change of that property.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    /// <summary>
    /// The "Sign in with Apple" button, coloured by its ButtonStyle.
    /// </summary>
    public class AppleSignInButton : Button
    {
        public static readonly BindableProperty ButtonStyleProperty = BindableProperty.Create("ButtonStyle", typeof(AppleSignInButtonStyle), typeof(AppleSignInButton), AppleSignInButtonStyle.Black,
            propertyChanged: (bindable, oldValue, newValue) => ((AppleSignInButton)bindable).ApplyStyle());

        public AppleSignInButton()
        {
            Text = "Sign in with Apple";
            // Needed because the default Black never raises propertyChanged, so without this call
            // the button would keep Button's own colours.
            ApplyStyle();
        }

        public AppleSignInButtonStyle ButtonStyle
        {
            get { return (AppleSignInButtonStyle)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        void ApplyStyle()
        {
            var black = ButtonStyle == AppleSignInButtonStyle.Black;
            BackgroundColor = black ? Color.Black : Color.White;
            TextColor = black ? Color.White : Color.Black;
            BorderColor = Color.Black;
            // Only WhiteOutline gets the 1-unit black border; every other style gets width 0.
            BorderWidth = ButtonStyle == AppleSignInButtonStyle.WhiteOutline ? 1 : 0;
        }
    }
}
