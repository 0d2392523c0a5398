using TelleRo.NativeFeatures;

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
