/*
 * Returns the fixed file URL of the APK's assets folder to shared code through the
 * DependencyService.
 */
using TelleRo.NativeFeatures;

[assembly: Xamarin.Forms.Dependency(typeof(TelleRo.Droid.NativeFeatures.BaseUrl))]

namespace TelleRo.Droid.NativeFeatures
{
    public class BaseUrl : IBaseUrl
    {
        public string Get()
        {
            return "file:///android_asset/";
        }
    }
}
