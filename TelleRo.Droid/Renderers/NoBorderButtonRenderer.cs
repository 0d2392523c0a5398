/*
 * Renders NoBorderButton on Android by tinting the native button's background drawable with the
 * element's BorderColor whenever the element changes.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using TelleRo.Controls;
using TelleRo.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(NoBorderButton), typeof(NoBorderButtonRenderer))]
namespace TelleRo.Droid.Renderers
{
    internal class NoBorderButtonRenderer : ButtonRenderer
    {
        public NoBorderButtonRenderer(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            var comp = Element as NoBorderButton;

            if (Control != null)
            {
                var cmpColorAndroid = comp.BorderColor.ToAndroid();
                // SrcAtop colours only the drawable's existing pixels, so the background keeps its
                // shape while its colour becomes BorderColor.
                Control.Background.SetColorFilter(cmpColorAndroid, PorterDuff.Mode.SrcAtop);
            }
        }
    }
}
