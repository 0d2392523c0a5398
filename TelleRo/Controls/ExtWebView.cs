/*
 * WebView subtype that adds no behaviour beyond its own type.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class ExtWebView : WebView
    {
        public ExtWebView()
        {
        }
    }
}
