/*
 * Renders ExtButton on Android with an optional custom border and the element's padding, and keeps
 * its text centred. When BorderWidth is positive, OnElementChanged replaces the native background
 * with a GradientDrawable built from the element's background colour, corner radius and border.
 * Padding is applied whether or not that happens. OnElementPropertyChanged sets the centre gravity
 * again after each property update.
 */
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using TelleRo.Controls;
using TelleRo.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TelleRo.Droid.Renderers;

[assembly: ExportRenderer(typeof(ExtButton), typeof(ExtButtonRenderer))]
namespace TelleRo.Droid.Renderers
{
    public class ExtButtonRenderer : ButtonRenderer
    {
        public ExtButtonRenderer(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (Control != null && e.NewElement != null)
                {
                    ExtButton formsButton = e.NewElement as ExtButton;
                    if (formsButton != null)
                    {
                        // A BorderWidth of zero or less keeps the native background, so
                        // CornerRadius and BackgroundColor reach the native view through this
                        // drawable only when a border is present.
                        if (formsButton.BorderWidth > 0)
                        {
                            var background = new GradientDrawable();
                            background.SetColor(formsButton.BackgroundColor.ToAndroid());
                            background.SetCornerRadius(formsButton.CornerRadius);
                            // The stroke width is truncated to whole pixels, so 1.8 becomes 1.
                            background.SetStroke((int)formsButton.BorderWidth, formsButton.BorderColor.ToAndroid());
                            Control.SetBackground(background);
                        }
                        var thickness = formsButton.Padding;
                        // Thickness values are truncated and passed as pixels, so a Left of 10.7
                        // becomes 10.
                        Control.SetPadding((int)thickness.Left, (int)thickness.Top, (int)thickness.Right, (int)thickness.Bottom);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs after the base handler on every property change, so the centring set here is what
        /// stays in effect after each base update.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                // text is not centered vertically https://bugzilla.xamarin.com/show_bug.cgi?id=16857
                Control.SetForegroundGravity(GravityFlags.CenterVertical | GravityFlags.CenterHorizontal);
            }

            // Center text config
            Control.Gravity = GravityFlags.CenterVertical | GravityFlags.CenterHorizontal;
        }
    }
}
