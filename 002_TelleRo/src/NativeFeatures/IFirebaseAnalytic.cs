using TelleRo.Models;

namespace TelleRo.NativeFeatures
{
    public interface IFirebaseAnalytic
    {
        /// <summary>
        /// The second page value is optional and defaults to null.
        /// </summary>
        void TrackPage(string eventValue1, string eventValue2 = null);
        void TrackEvent(EventName eventName, EventKey eventKey, string eventValue);
        bool Enable { get;set; }
    }
}
