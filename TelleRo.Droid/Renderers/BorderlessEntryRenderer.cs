/*
 * Clears the native background of Entry controls so that Android draws no underline under them.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TelleRo.Droid.Renderers;

namespace TelleRo.Droid.Renderers
{
    /// <summary>
    /// Renderer to remove the bottom border from Entries
    /// </summary>
    public class BorderlessEntryRenderer : EntryRenderer
    {
        public BorderlessEntryRenderer(Android.Content.Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // This runs only on first attachment, when there is no previous element being
            // replaced.
            if (e.OldElement is null)
            {
                Control.Background = null;
            }
        }
    }
}
