/*
 * Saves an image source as a JPEG in the public Pictures folder, notifies the media scanner, and
 * reports success as a bool. URI sources are downloaded over HTTP and decoded. Other sources are
 * decoded by the Forms image handler that GetHandler picks for their type. The file name comes
 * from the normalized title, so a second save with the same title overwrites the first file.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using static GARBEVEL.Library.Droid.Social.SharingCenter;
using TelleRo.Droid;
using TelleRo.Helpers;
using TelleRo.NativeFeatures;
using Plugin.CurrentActivity;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Environment = Android.OS.Environment;
using Stream = System.IO.Stream;

[assembly: Xamarin.Forms.Dependency(typeof(TelleRo.Droid.NativeFeatures.Picture))]

namespace TelleRo.Droid.NativeFeatures
{
    public class Picture : IPicture
    {
        public async Task<bool> SavePictureToDisk(ImageSource imgSrc, string title)
        {
            try
            {
                Bitmap returnedBitmap = null;
                // Remote images are fetched directly rather than through a Forms handler; a
                // non-success HTTP status throws and ends in the false result.
                if (imgSrc is UriImageSource)
                {
                    using var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                    using var response = await client.GetAsync(((UriImageSource)imgSrc).Uri);
                    response.EnsureSuccessStatusCode();

                    using var stream = await response.Content.ReadAsStreamAsync();
                    returnedBitmap = BitmapFactory.DecodeStream(stream);
                }
                else
                {
                    IImageSourceHandler handler = GetHandler(imgSrc);
                    // For a source type GetHandler does not cover, the handler is null and this
                    // call throws, which also returns false.
                    returnedBitmap = await handler.LoadImageAsync(imgSrc, CrossCurrentActivity.Current.AppContext);
                }

                string root = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures).AbsolutePath;
                string filePath = System.IO.Path.Combine(root, ParseHelper.NormalizeKey(title) + ".jpg");

                // The Pictures folder is created first if it does not yet exist.
                Directory.CreateDirectory(root);
                using (var fs = new FileStream(filePath, FileMode.Create))
                {
                    // Quality 100 is the highest JPEG setting; the bitmap is disposed as soon as
                    // its bytes are written.
                    returnedBitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, fs);
                    returnedBitmap.Dispose();
                    fs.Close();

                    var file = new Java.IO.File(filePath);
                    // The scan broadcast registers the new file with the media store, so gallery
                    // apps list it.
                    ShareContext.ApplicationContext.SendBroadcast(new Intent(Intent.ActionMediaScannerScanFile, Android.Net.Uri.FromFile(file)));

                    GC.Collect();

                    return true;
                }

            }
            catch (Exception)
            {
                // Any failure, from download to file write, is caught and reported only as false.
                return false;
            }
        }

        /// <summary>
        /// Maps a URI, file or stream source to its matching Forms image handler; any other
        /// ImageSource type gives null.
        /// </summary>
        static IImageSourceHandler GetHandler(ImageSource source)
        {
            IImageSourceHandler returnValue = null;

            if (source is UriImageSource)
            {
                returnValue = new ImageLoaderSourceHandler();
            }
            else if (source is FileImageSource)
            {
                returnValue = new FileImageSourceHandler();
            }
            else if (source is StreamImageSource)
            {
                returnValue = new StreamImagesourceHandler();
            }

            return returnValue;
        }
    }
}
