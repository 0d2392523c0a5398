// Stand-in for the Xamarin.FFImageLoading.Forms package, which can't be had here. CachedImage is a
// Forms Image that loads its Source when it changes: a URI through the HttpClient that
// ImageService.Instance was initialized with, a stream by reading it. It reads the picture's real
// width and height from its PNG, GIF or JPEG header and raises Success, or Error when the load or the
// header fails, then Finish, on the main thread. Bundled files (FileImageSource) are the device's own
// drawables and are not loaded here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public static class CachedImageEvents
    {
        public class SuccessEventArgs : EventArgs
        {
            public SuccessEventArgs(ImageInformation imageInformation)
            {
                ImageInformation = imageInformation;
            }

            public ImageInformation ImageInformation { get; }
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }

        public class FinishEventArgs : EventArgs
        {
        }
    }

    public class CachedImage : Image
    {
        /// <summary>
        /// This stub only keeps the placeholders, downsampling and transformations. The package
        /// shows the placeholders while loading or after an error, and applies the others to the
        /// decoded picture.
        /// </summary>
        public static readonly BindableProperty LoadingPlaceholderProperty =
            BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty ErrorPlaceholderProperty =
            BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public static readonly BindableProperty TransformationsProperty =
            BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage));

        int _Loads;

        public ImageSource LoadingPlaceholder
        {
            get => (ImageSource)GetValue(LoadingPlaceholderProperty);
            set => SetValue(LoadingPlaceholderProperty, value);
        }

        public ImageSource ErrorPlaceholder
        {
            get => (ImageSource)GetValue(ErrorPlaceholderProperty);
            set => SetValue(ErrorPlaceholderProperty, value);
        }

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        public List<ITransformation> Transformations
        {
            get => (List<ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }

        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;
        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;
        public event EventHandler<CachedImageEvents.FinishEventArgs> Finish;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == SourceProperty.PropertyName)
                Load(Source);
        }

        async void Load(ImageSource source)
        {
            var load = Interlocked.Increment(ref _Loads);
            // Other sources raise no event here, unlike the package, which loads files and
            // resources too and reports Success or Error and then Finish.
            if (!(source is UriImageSource) && !(source is StreamImageSource))
                return;

            ImageInformation information = null;
            Exception error = null;
            try
            {
                // Each load fetches the bytes again. The package would serve a repeated source
                // from its memory and disk caches.
                var data = await Read(source).ConfigureAwait(false);
                information = ReadSize(data) ?? throw new InvalidDataException("The picture is not a PNG, GIF or JPEG.");
            }
            catch (Exception e)
            {
                error = e;
            }

            // The events fire only for the newest load: a load that was overtaken by a newer
            // Source ends silently.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (load != _Loads)
                    return;
                if (error == null)
                    Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs(information));
                else
                    Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs(error));
                Finish?.Invoke(this, new CachedImageEvents.FinishEventArgs());
            });
        }

        static async Task<byte[]> Read(ImageSource source)
        {
            if (source is UriImageSource uri)
                return await ImageService.Instance.Config.HttpClient.GetByteArrayAsync(uri.Uri).ConfigureAwait(false);

            using (var stream = await ((StreamImageSource)source).Stream(CancellationToken.None).ConfigureAwait(false))
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory).ConfigureAwait(false);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Width and height from a PNG (IHDR), GIF (logical screen) or JPEG (start-of-frame) header;
        /// null for anything else.
        /// </summary>
        static ImageInformation ReadSize(byte[] d)
        {
            int BigEndian(int i) => (d[i] << 8) | d[i + 1];

            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                return new ImageInformation((BigEndian(16) << 16) | BigEndian(18), (BigEndian(20) << 16) | BigEndian(22));

            if (d.Length >= 10 && d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
                return new ImageInformation(d[6] | (d[7] << 8), d[8] | (d[9] << 8));

            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < d.Length && d[i] == 0xFF)
                {
                    var marker = d[i + 1];
                    if (marker == 0xFF)
                    {
                        i++;
                        continue;
                    }
                    var startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (startOfFrame)
                        return new ImageInformation(BigEndian(i + 7), BigEndian(i + 5));
                    i += 2 + BigEndian(i + 2);
                }
            }
            return null;
        }
    }
}
