// Stand-in for the Xamarin.FFImageLoading package (core), which can't be had here: the image service
// keeps the configuration it is initialized with, whose HttpClient CachedImage loads pictures through,
// and ImageInformation carries a loaded picture's real size.
using System.Net.Http;
using FFImageLoading.Config;

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public bool BitmapOptimizations { get; set; } = true;
        public HttpClient HttpClient { get; set; }
    }
}

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }

    public class ImageInformation
    {
        public ImageInformation(int originalWidth, int originalHeight)
        {
            OriginalWidth = originalWidth;
            OriginalHeight = originalHeight;
        }

        public int OriginalWidth { get; }
        public int OriginalHeight { get; }
    }
}

namespace FFImageLoading
{
    public interface IImageService
    {
        Configuration Config { get; }
        void Initialize(Configuration configuration);
    }

    public class ImageService : IImageService
    {
        public static IImageService Instance { get; } = new ImageService();

        public Configuration Config { get; private set; } = new Configuration { HttpClient = new HttpClient() };

        public void Initialize(Configuration configuration)
        {
            if (configuration.HttpClient == null)
                configuration.HttpClient = new HttpClient();
            Config = configuration;
        }
    }
}
