/*
 * Renders ExtEntry on Android with a white text-selection highlight and tints its native
 * background, which colours the underline, with the element's BorderColor.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using TelleRo.Controls;
using TelleRo.Droid;
using Android.Graphics;
using Color = Xamarin.Forms.Color;
using Android.OS;
using Android.Content.Res;

[assembly: ExportRenderer(typeof(ExtEntry), typeof(TelleRo.Droid.Renderers.CustomEntryRenderer))]
namespace TelleRo.Droid.Renderers
{
    internal class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            var comp = Element as ExtEntry;

            if (Control != null)
            {
                Control.SetHighlightColor(Android.Graphics.Color.White);
                var cmpColorAndroid = comp.BorderColor.ToAndroid();
                // Lollipop and later versions tint through BackgroundTintList; older versions
                // apply a colour filter to the background drawable instead.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(cmpColorAndroid);
                }
                else
                {
                    // SrcAtop paints the colour only over the drawable's existing pixels, so the
                    // underline keeps its shape while its colour changes.
                    Control.Background.SetColorFilter(cmpColorAndroid, PorterDuff.Mode.SrcAtop);
                }
                
            }
        }
    }
}
