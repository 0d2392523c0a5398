/*
 * Draws BorderBoxView on Android by hand as a filled rectangle with a stroked border, using the
 * element's BackgroundColor, BorderColor and BorderThickness. Colour components come in on the 0–1
 * scale, and ConvertTo255ScaleColor turns them into 0–255 channels. When BorderThickness changes,
 * OnElementPropertyChanged enables drawing on the view and invalidates it so that Draw runs again.
 */
using System;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TelleRo.Controls;
using TelleRo.Droid.Renderers;
using Android.Graphics;
using System.ComponentModel;

[assembly: ExportRenderer(typeof(TelleRo.Controls.BorderBoxView), typeof(BorderBoxViewRenderer))]
namespace TelleRo.Droid.Renderers
{
    public class BorderBoxViewRenderer : BoxRenderer
    {
        public BorderBoxViewRenderer(Context context) : base(context)
        {
        }

        public override void Draw(Canvas canvas)
        {
            try
            {
                var boxView = Element as BorderBoxView;
                if (boxView != null)
                {
                    Paint paint = new Paint();
                    paint.SetARGB(ConvertTo255ScaleColor(boxView.BorderColor.A),
                        ConvertTo255ScaleColor(boxView.BorderColor.R),
                        ConvertTo255ScaleColor(boxView.BorderColor.G),
                        ConvertTo255ScaleColor(boxView.BorderColor.B));
                    paint.SetStyle(Paint.Style.Stroke);
                    paint.StrokeWidth = (float)boxView.BorderThickness;

                    Paint paintFill = new Paint();
                    paintFill.SetARGB(ConvertTo255ScaleColor(boxView.BackgroundColor.A),
                        ConvertTo255ScaleColor(boxView.BackgroundColor.R),
                        ConvertTo255ScaleColor(boxView.BackgroundColor.G),
                        ConvertTo255ScaleColor(boxView.BackgroundColor.B));
                    paintFill.SetStyle(Paint.Style.Fill);

                    var canvasRect = canvas.ClipBounds;
                    // The border rectangle sits one pixel inside the clip bounds, and Android
                    // centres a stroke on the rectangle's edges, so half of a thick border reaches
                    // outward toward the clip edge.
                    var borderRect = new Android.Graphics.Rect(1, 1, canvasRect.Right - 1, canvasRect.Bottom - 1);

                    // The fill is drawn first so that the border stroke lands on top of it.
                    canvas.DrawRect(canvasRect, paintFill);
                    canvas.DrawRect(borderRect, paint);
                }
            }
            catch
            {
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == BorderBoxView.BorderThicknessProperty.PropertyName)
            {
                // Clearing the will-not-draw flag makes Android call Draw for this view, and
                // Invalidate then asks for that redraw.
                SetWillNotDraw(false);
                Invalidate();
            }
        }

        int ConvertTo255ScaleColor(double color)
        {
            // Rounds up: a component of 0.5 gives 127.5 and becomes 128, and 1.0 gives 255.
            return (int)Math.Ceiling(color * 255);
        }
    }
}
