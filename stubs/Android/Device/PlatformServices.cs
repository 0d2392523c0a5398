// Stands in for what Xamarin.Forms.Platform.Android gives Forms core headless: the platform services
// (main thread, timers, animation ticker, hashes, named sizes, network streams, the image cache's store,
// opening URIs, plain native sizes), the device info and the system styles.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AndroidDevice
{
    sealed class PlatformServices : IPlatformServices
    {
        readonly Phone _phone;

        public PlatformServices(Phone phone)
        {
            _phone = phone;
        }

        public bool IsInvokeRequired => !_phone.Loop.IsMainThread;

        /// <summary>
        /// The theme here is always Light. On Android it follows the system's dark-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _phone.Loop.Post(action);

        public Ticker CreateTicker() => new LoopTicker(_phone.Loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>Android's text sizes in dp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 14;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            if (uri.IsFile)
                return File.OpenRead(uri.LocalPath);
            var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
            var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                Phone.Log("Image", $"could not retrieve {uri}: {(int)response.StatusCode}");
                return null;
            }
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new IsolatedStorage(Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Path.GetTempPath(), "cache"));

        public void OpenUriAction(Uri uri) =>
            _phone.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.ToString())));

        public void StartTimer(TimeSpan interval, Func<bool> callback) => _phone.Loop.StartTimer(interval, callback);

        public void QuitApplication() => _phone.Loop.Post(_phone.Quit);

        /// <summary>Plain sizes in dp: text at half its font size a character and 1.3 lines, controls of a finger's height.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double maxWidth = double.IsInfinity(widthConstraint) || widthConstraint <= 0 ? Phone.ScreenWidth : widthConstraint;
            Size size;
            switch (view)
            {
                case Label label:
                    var fontSize = label.FontSize > 0 ? label.FontSize : 14;
                    var textWidth = ((label.FormattedText?.ToString() ?? label.Text) ?? "").Length * fontSize / 2;
                    size = new Size(Math.Min(textWidth, maxWidth), Math.Max(1, Math.Ceiling(textWidth / maxWidth)) * fontSize * 1.3);
                    break;
                case Button button:
                    size = new Size(Math.Min((button.Text ?? "").Length * 8 + 32, maxWidth), 48);
                    break;
                case InputView _:
                    size = new Size(maxWidth, 48);
                    break;
                default:
                    size = new Size(40, 40);
                    break;
            }
            return new SizeRequest(size);
        }

        sealed class LoopTicker : Ticker
        {
            readonly MainLoop _loop;
            int _run;
            bool _enabled;

            public LoopTicker(MainLoop loop)
            {
                _loop = loop;
            }

            protected override void EnableTimer()
            {
                if (_enabled)
                    return;
                _enabled = true;
                int run = ++_run;
                _loop.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                {
                    if (run != _run)
                        return false;
                    SendSignals();
                    return run == _run;
                });
            }

            protected override void DisableTimer()
            {
                _enabled = false;
                _run++;
            }
        }

        sealed class IsolatedStorage : IIsolatedStorageFile
        {
            readonly string _root;

            public IsolatedStorage(string root)
            {
                _root = root;
                Directory.CreateDirectory(root);
            }

            string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    sealed class DeviceInfo : Xamarin.Forms.Internals.DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Phone.WidthPixels, Phone.HeightPixels);

        public override Size ScaledScreenSize => new Size(Phone.ScreenWidth, Phone.ScreenHeight);

        public override double ScalingFactor => Phone.Density;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary
        {
            [Device.Styles.TitleStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 24.0 } } },
            [Device.Styles.SubtitleStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 16.0 } } },
            [Device.Styles.BodyStyleKey] = new Style(typeof(Label)),
            [Device.Styles.CaptionStyleKey] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = 12.0 } } },
            [Device.Styles.ListItemTextStyleKey] = new Style(typeof(Label)),
            [Device.Styles.ListItemDetailTextStyleKey] = new Style(typeof(Label)),
        };
    }
}
