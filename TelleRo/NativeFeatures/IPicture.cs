/*
 * Declares saving an ImageSource to disk under a title, which resolves to a bool result.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TelleRo.NativeFeatures
{
    public interface IPicture
    {
        Task<bool> SavePictureToDisk(ImageSource imgSrc, string title);
    }
}
