// Stand-in for the Xam.Plugin.Media package, which can't be had here. The device's camera and gallery
// both answer with the newest picture in its Pictures folder ($EXTERNAL_STORAGE/Pictures); with none
// there the user has cancelled (null).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Front,
    }

    public enum PhotoSize
    {
        MaxWidthHeight,
    }

    public class StoreMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : StoreMediaOptions
    {
        public CameraDevice DefaultCamera { get; set; }
        public int CompressionQuality { get; set; } = 100;
        public int? MaxWidthHeight { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;
        public int? MaxWidthHeight { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        readonly string _Path;

        public MediaFile(string path)
        {
            _Path = path;
        }

        public Stream GetStream() => File.OpenRead(_Path);

        /// <summary>
        /// The device's pictures are stored upright, so the file is read as it is.
        /// </summary>
        public Stream GetStreamWithImageRotatedForExternalStorage() => GetStream();
    }

    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();

        sealed class DeviceMedia : IMedia
        {
            /// <summary>
            /// The options are ignored in this stub, unlike the plugin, which takes a new photo and
            /// stores, resizes and compresses it by them.
            /// </summary>
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default)
            {
                return Task.FromResult(NewestPicture());
            }

            /// <summary>
            /// The options are ignored here too, while the plugin's picker resizes and recompresses
            /// the chosen picture by them.
            /// </summary>
            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default)
            {
                return Task.FromResult(NewestPicture());
            }

            static MediaFile NewestPicture()
            {
                var storage = Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
                var pictures = string.IsNullOrEmpty(storage) ? null : new DirectoryInfo(System.IO.Path.Combine(storage, "Pictures"));
                if (pictures == null || !pictures.Exists)
                    return null;
                var newest = pictures.GetFiles().OrderByDescending(x => x.LastWriteTimeUtc).FirstOrDefault();
                return newest == null ? null : new MediaFile(newest.FullName);
            }
        }
    }
}
