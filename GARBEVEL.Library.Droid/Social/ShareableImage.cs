using System;
using System.IO;
using Android.Content;
using Android.Net;
using Android.OS;
using GARBEVEL.Library.Social;
using ModernHttpClient;
using GARBEVEL.Library.Droid.Util;
using System.Net.Http;

namespace GARBEVEL.Library.Droid.Social
{
    /// <summary>
    /// Picture shareable.
    /// </summary>
    public class ShareableImage : Shareable, IShareableImage
    {
        const string StoragePermission = "android.permission.WRITE_EXTERNAL_STORAGE";

        /// <summary>
        /// Gets or sets the image URI.
        /// </summary>
        /// <value>The image URI.</value>
        public System.Uri ImageUri { get; set; }

        /// <summary>
        /// Call the appropriate social media site.
        /// </summary>
        public override void Share()
        {
            IPermissionManager manager = SharingCenter.PermissionManager;

            // With no permission manager set, sharing an image does nothing.
            if (manager != null)
            {
                // The handler is added once per share and removed when the storage permission's
                // answer arrives, so repeated shares do not add more handlers.
                manager.PermissionGranted -= PermissionGranted;
                manager.PermissionGranted += PermissionGranted;
                manager.RequestPermission(StoragePermission);
            }
        }

        /// <summary>
        /// Gets the intent.
        /// </summary>
        /// <value>The intent.</value>
        protected override Intent Intent
        {
            get
            {
                // The image is shared as a file URI pointing at the downloaded copy.
                Android.Net.Uri uri = Android.Net.Uri.Parse("file://" + FilePath);
                return new Intent(Intent.ActionSend)
                    .SetType("image/jpeg")
                    .PutExtra(Intent.ExtraStream, uri)
                    .PutExtra(Intent.ExtraText, Text)
                    .AddFlags(ActivityFlags.GrantReadUriPermission);
            }
        }

        /// <summary>
        /// Gets the file path.
        /// </summary>
        /// <value>The file path.</value>
        protected string FilePath
        {
            get
            {
                string path = Android.OS.Environment.ExternalStorageDirectory.Path;
                // The last URI segment is used as the file name, so two images with the same name
                // overwrite each other.
                string filename = ImageUri.Segments[ImageUri.Segments.Length - 1];
                return System.IO.Path.Combine(path, filename);
            }
        }

        protected async void PermissionGranted(object sender, PermissionGrantedEventArgs e)
        {
            // Other permission results reaching this handler are ignored.
            if (e.Permission.Equals(StoragePermission))
                SharingCenter.PermissionManager.PermissionGranted -= PermissionGranted;
            if (e.Permission.Equals(StoragePermission) && e.IsGranted)
            {
                try
                {
                    var httpClient = new HttpClient(new NativeMessageHandler());
                    var response = await httpClient.GetAsync(ImageUri);
                    // An error status is not written as the image.
                    response.EnsureSuccessStatusCode();
                    // The download is written before the share starts, so the receiving app finds
                    // a complete file.
                    using (var stream = new FileStream(FilePath, FileMode.Create))
                        await response.Content.CopyToAsync(stream);

                    // Download or write errors are swallowed and no share happens.
                    Context.StartActivity(Intent);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
