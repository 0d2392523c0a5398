/*
 * Declares an awaitable share of a message together with an image and a name for that image.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TelleRo.NativeFeatures
{
    public interface IShare
    {
        Task Share(string message, ImageSource image, string imageName);
    }
}
