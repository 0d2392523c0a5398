/*
 * BoxView that carries bindable border color and thickness values; it only stores them and draws
 * nothing itself.
 */
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class BorderBoxView : BoxView
    {
        /// <summary>
        /// Transparent by default, so a border stays invisible until a color is set.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(BorderBoxView), Color.Transparent);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        /// <summary>
        /// Defaults to 0.0, meaning no border width.
        /// </summary>
        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(double), typeof(BorderBoxView), 0.0);

        public double BorderThickness
        {
            get { return (double)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public BorderBoxView()
        {
        }
    }
}
