/*
 * Suppresses the tap highlight on a list's rows by making the native ListView's selector and cache
 * colour hint transparent each time a cell is built.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using TelleRo.Droid.Renderers;
using Xamarin.Forms.Platform.Android;

namespace TelleRo.Droid.Renderers
{
    public class FlowListViewInternalCellRenderer : ViewCellRenderer
    {
        protected override Android.Views.View GetCellCore(Xamarin.Forms.Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            Android.Views.View nativeCell = base.GetCellCore(item, convertView, parent, context);

            // A parent that is not a native ListView is left as it is, and the cell from the base
            // renderer is returned unchanged either way.
            var nativeListview = parent as ListView;

            if (nativeListview != null)
            {
                // Disable tap effect
                nativeListview.SetSelector(Android.Resource.Color.Transparent);

                // Disable Tap effect on Android 5
                nativeListview.CacheColorHint = Color.Transparent;
            }

            return nativeCell;
        }
    }
}
