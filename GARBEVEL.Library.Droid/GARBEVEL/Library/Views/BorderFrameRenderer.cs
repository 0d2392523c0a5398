using Xamarin.Forms;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using GARBEVEL.Library.Views;
using Android.Util;
using Android.Graphics.Drawables;

namespace GARBEVEL.Library.Views
{
    /// <summary>
    /// Draws a frame around a control.
    /// </summary>
    public class BorderFrameRenderer : VisualElementRenderer<BorderFrame>
    {
        /// <summary>
        /// Sets up the class
        /// </summary>
        /// <param name="context">Context of the control</param>
        public BorderFrameRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Triggers when the rendered element changes
        /// </summary>
        /// <param name="e">Event triggering this method</param>
        protected override void OnElementChanged(ElementChangedEventArgs<BorderFrame> e)
        {
            // The base call runs first so the native view exists before its background is
            // replaced.
            base.OnElementChanged(e);
            BorderFrame element = e.NewElement;
            if (element != null)
            {
                GradientDrawable gradientDrawable = new GradientDrawable();
                gradientDrawable.SetColor(element.BackgroundColor.ToAndroid());
                int outlineWidth = element.OutlineWidth;
                // A zero or negative width draws no stroke at all, only the fill colour.
                if (outlineWidth > 0)
                {
                    DisplayMetrics metrics = Context.Resources.DisplayMetrics;
                    // Outline width is in device-independent units; scaling by density turns it
                    // into pixels, so 2 at density 3.0 becomes a 6 pixel stroke.
                    outlineWidth = (int)(outlineWidth * metrics.Density);
                    gradientDrawable.SetStroke(outlineWidth, element.BorderColor.ToAndroid());
                }

                // Only a new element sets the background; later changes to the element's colours
                // or width are not reapplied here.
                Background = gradientDrawable;
            }
        }
    }
}
