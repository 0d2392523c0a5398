using System.Threading.Tasks;

namespace TelleRo.NativeFeatures
{
    /// <summary>
    /// Implemented per platform; callers receive the image bytes asynchronously.
    /// </summary>
    public interface IScreenshotManager
    {
        // Returns a byte[] containing an image of the current screen
        Task<byte[]> CaptureAsync();
    }
}
