/*
 * Captures the current activity's whole window by drawing its decor view into an ARGB bitmap, and
 * returns the result as PNG bytes. It first waits one second, so changes made just before the call
 * can be rendered.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using TelleRo.NativeFeatures;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(TelleRo.Droid.NativeFeatures.ScreenshotManager))]

namespace TelleRo.Droid.NativeFeatures
{
    public class ScreenshotManager : IScreenshotManager
    {
        public async Task<byte[]> CaptureAsync()
        {
            await Task.Delay(TimeSpan.FromSeconds(1));
            var view = CrossCurrentActivity.Current.Activity.Window.DecorView;
            // The measured size of the decor view gives the capture size, so a view that has not
            // been measured yet gives a zero size.
            Bitmap bitmap = Bitmap.CreateBitmap(view.MeasuredWidth,
                view.MeasuredHeight,
                           Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(bitmap);
            view.Draw(canvas);
            using (var stream = new MemoryStream())
            {
                // PNG is lossless, so the quality argument 0 has no effect.
                bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
                var bitmapData = stream.ToArray();
                await stream.DisposeAsync();

                return bitmapData;
            }
        }
    }
}
