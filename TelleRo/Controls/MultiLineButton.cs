using Xamarin.Forms;

namespace TelleRo.Controls
{
    /// <summary>
    /// A button drawn by its content, so its text can wrap over several lines; the content carries
    /// the tap.
    /// </summary>
    public class MultiLineButton : ContentView
    {
    }
}
