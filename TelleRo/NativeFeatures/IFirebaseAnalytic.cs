using TelleRo.Models;

namespace TelleRo.NativeFeatures
{
    public interface IFirebaseAnalytic
    {
        /// <summary>
        /// The page source is optional and defaults to null.
        /// </summary>
        void TrackPage(string pageName, string pageSource = null);
        void TrackEvent(EventName eventName, EventKey eventKey, string eventValue);
        bool Enable { get;set; }
    }
}
