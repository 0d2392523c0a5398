using Xamarin.Forms;

namespace GARBEVEL.Library.Views
{
    /// <summary>
    /// A frame drawn with an outline of OutlineWidth device-independent units in its BorderColor.
    /// </summary>
    public class BorderFrame : Frame
    {
        public static readonly BindableProperty OutlineWidthProperty =
            BindableProperty.Create(nameof(OutlineWidth), typeof(int), typeof(BorderFrame), 0);

        public int OutlineWidth
        {
            get { return (int)GetValue(OutlineWidthProperty); }
            set { SetValue(OutlineWidthProperty, value); }
        }
    }
}
