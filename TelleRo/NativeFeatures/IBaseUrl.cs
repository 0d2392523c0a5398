/*
 * Declares a hook whose Get returns a base URL as a string.
 */
namespace TelleRo.NativeFeatures
{
    public interface IBaseUrl
    {
        string Get();
    }
}
