/*
 * Opens the system share chooser with a message and an image. The image is loaded, written to the
 * public Downloads folder under the given name, announced to the media scanner, and attached as a
 * FileProvider content URI. A loading dialog covers the work; on failure the dialog is hidden and
 * the exception is rethrown to the caller. The class derives from Activity but is created through
 * the DependencyService and only uses the application context captured in its constructor.
 */
using Android.Content;
using Android.Media;
using Android.OS;
using Java.IO;
using TelleRo.NativeFeatures;
using static GARBEVEL.Library.Droid.Social.SharingCenter;
using Plugin.CurrentActivity;
using System;
using Acr.UserDialogs;
using Android.App;
using Android.Graphics;
using Uri = Android.Net.Uri;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.IO;
using System.Threading.Tasks;
using System.Net.Http;
using AndroidX.Core.Content;

[assembly: Xamarin.Forms.Dependency(typeof(TelleRo.Droid.NativeFeatures.ShareService))]

namespace TelleRo.Droid.NativeFeatures
{
    public class ShareService : Activity, IShare
    {
        /// <summary>
        /// Holds the most recently written file; each Share call replaces it.
        /// </summary>
        Java.IO.File _File;
        readonly Context _Context;

        public ShareService()
        {
            // The application context is captured once here and used for image loading, the
            // FileProvider and starting the chooser.
            _Context = CrossCurrentActivity.Current.AppContext;
        }

        public async Task Share(string message, ImageSource image, string imageName)
        {
            // The loading dialog is hidden on success and when a step fails.
            UserDialogs.Instance.ShowLoading("Please Wait...");
            try
            {
                Intent intent = new Intent(Intent.ActionSend);
                intent.PutExtra(Intent.ExtraText, message);
                intent.SetType("image/jpg");

                Bitmap bitmap;
                // Remote images are downloaded directly; a non-success status throws and reaches
                // the catch block.
                if (image is UriImageSource imageSource)
                {
                    using var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
                    using var response = await client.GetAsync(imageSource.Uri);
                    response.EnsureSuccessStatusCode();

                    using var stream = await response.Content.ReadAsStreamAsync();
                    bitmap = BitmapFactory.DecodeStream(stream);
                }
                else
                {
                    ImageLoaderSourceHandler imageLoader = new ImageLoaderSourceHandler();
                    bitmap = await imageLoader.LoadImageAsync(image, _Context);
                }

                // The name is appended to the Downloads directory name, so imageName "card" gives
                // Download/card.jpg under external storage; an existing file with that name is
                // overwritten.
                var imageFile = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads + Java.IO.File.Separator + imageName + ".jpg");

                using (var fs = new FileStream(imageFile.AbsolutePath, FileMode.Create))
                {
                    // PNG is lossless, so the quality value 100 is ignored.
                    bitmap.Compress(Bitmap.CompressFormat.Png, 100, fs);
                    fs.Dispose();
                    fs.Close();
                }


                _File = new Java.IO.File(imageFile.AbsolutePath);
                ShareContext.ApplicationContext.SendBroadcast(new Intent(Intent.ActionMediaScannerScanFile, Uri.FromFile(_File)));

                UserDialogs.Instance.HideLoading();

                // The file goes to the chosen app as a content URI of the app's FileProvider
                // (Android 7 and later refuse a file URI), which it is allowed to read.
                intent.PutExtra(Intent.ExtraStream, FileProvider.GetUriForFile(_Context, "com.tellero.droid.fileprovider", imageFile));
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                // Started from the application context, so the chooser opens in a new task.
                _Context.StartActivity(Intent.CreateChooser(intent, "Share Image").AddFlags(ActivityFlags.NewTask));
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                throw;
            }
        }
    }
}
