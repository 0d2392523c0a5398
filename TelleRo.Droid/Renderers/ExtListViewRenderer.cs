/*
 * Renders ExtListView on Android. It turns off the tap highlight when SelectionEnabled is false
 * and hides both scrollbars when IsScrollbarVisible is false.
 */
using Xamarin.Forms.Platform.Android;
using TelleRo.Controls;
using TelleRo.Droid.Renderers;
using Android.Content;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(ExtListView), typeof(ExtListViewRenderer))]
namespace TelleRo.Droid.Renderers
{
    public class ExtListViewRenderer : ListViewRenderer
    {
        public ExtListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control != null)
            {
                // The direct cast relies on the registration above, which pairs this renderer with
                // ExtListView; any other element type would throw here.
                var ctrl = (ExtListView)e.NewElement;
                if (!ctrl.SelectionEnabled)
                {
                    // http://stackoverflow.com/questions/9204458/android-listview-how-to-remove-selector
                    Control.SetSelector(Resource.Layout.transparent);
                }
                if (!ctrl.IsScrollbarVisible)
                {
                    // Both scrollbar directions are switched off together.
                    Control.VerticalScrollBarEnabled = false;
                    Control.HorizontalScrollBarEnabled = false;
                }
            }
        }

    }
}
