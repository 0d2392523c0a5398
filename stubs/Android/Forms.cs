// Stands in for Xamarin.Forms.Platform.Android (the Android backend of Xamarin.Forms 5): Forms.Init,
// FormsAppCompatActivity, the Export attributes, ToAndroid and the image source handlers. What the real
// backend does with native views the device does headless (Device/Phone.cs, Device/Screen.cs).
using System;
using System.Threading;
using System.Threading.Tasks;
using AndroidDevice;
using AActivity = Android.App.Activity;
using AColor = Android.Graphics.Color;
using Bitmap = Android.Graphics.Bitmap;
using BitmapFactory = Android.Graphics.BitmapFactory;
using Bundle = Android.OS.Bundle;
using Context = Android.Content.Context;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>The activity Init was given.</summary>
        public static Context Context { get; set; }

        /// <summary>
        /// Sets Device.PlatformServices to the device's (main loop, timers, network, sizes), Device.Info and
        /// the system resources, and registers the app's renderers, cells, image handlers, effects and
        /// dependencies through the Registrar.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Phone.Current.InitForms();
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
    {
        public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The activity that shows a Forms application: LoadApplication puts its pages on the device's screen;
    /// the first start starts the application; the back button goes to the application's pages first.
    /// </summary>
    public class FormsAppCompatActivity : AActivity
    {
        Application _application;
        bool _started;

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            Phone.Current.Show(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application == null)
                return;
            if (!_started)
                _application.SendStart();
            else
                _application.SendResume();
            _started = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (_application != null && Phone.Current.SendBackButtonPressed(_application))
                return;
            base.OnBackPressed();
        }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self)
        {
            static int Channel(double value) => (int)(byte.MaxValue * Math.Clamp(value, 0, 1));
            return new AColor(Channel(self.R), Channel(self.G), Channel(self.B), Channel(self.A));
        }
    }

    public interface IImageSourceHandler : IRegisterable
    {
        Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken));
    }

    /// <summary>A bundled image: the device has no drawables, so only a file of that path is found.</summary>
    public sealed class FileImageSourceHandler : IImageSourceHandler
    {
        public Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            var file = (imagesource as FileImageSource)?.File;
            return Task.FromResult(string.IsNullOrEmpty(file) ? null : BitmapFactory.DecodeFile(file));
        }
    }

    public sealed class StreamImagesourceHandler : IImageSourceHandler
    {
        public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            if (!(imagesource is StreamImageSource source) || source.Stream == null)
                return null;
            using var stream = await ((IStreamImageSource)source).GetStreamAsync(cancelationToken).ConfigureAwait(false);
            return stream == null ? null : BitmapFactory.DecodeStream(stream);
        }
    }

    /// <summary>A picture from a URI, through Forms' image cache and the device's network.</summary>
    public sealed class ImageLoaderSourceHandler : IImageSourceHandler
    {
        public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context, CancellationToken cancelationToken = default(CancellationToken))
        {
            if (!(imagesource is UriImageSource source) || source.Uri == null)
                return null;
            using var stream = await source.GetStreamAsync(cancelationToken).ConfigureAwait(false);
            return stream == null ? null : BitmapFactory.DecodeStream(stream);
        }
    }
}
