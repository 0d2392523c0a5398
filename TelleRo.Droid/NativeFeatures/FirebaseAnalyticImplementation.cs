/*
 * Sends page views and named events to Firebase Analytics through the FirebaseAnalytics instance
 * held by MainActivity. Both methods do nothing while Enable is false; it starts as true. Enum
 * names are used as event names and parameter keys.
 */
using System;
using Firebase.Analytics;
using TelleRo.Models;
using TelleRo.NativeFeatures;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(TelleRo.Droid.NativeFeatures.FirebaseAnalyticImplementation))]

namespace TelleRo.Droid.NativeFeatures
{
    public class FirebaseAnalyticImplementation : IFirebaseAnalytic
    {
        readonly FirebaseAnalytics _FireBaseAnalytic;
        public bool Enable { get; set; }

        public FirebaseAnalyticImplementation()
        {
            Enable = true;

            // The cast requires the current activity to be MainActivity; any other activity makes
            // the constructor throw, so the service has to be created while MainActivity is
            // current.
            var activity = (MainActivity)CrossCurrentActivity.Current.Activity;
            _FireBaseAnalytic = activity.FirebaseAnalytic;
        }

        public void TrackPage(string pageName, string pageSource = null)
        {
            if (Enable)
            {
                var firebaseValue = new Android.OS.Bundle();
                firebaseValue.PutString("PAGE_NAME", pageName);

                if (!string.IsNullOrWhiteSpace(pageSource))
                {
                    // Blank or null sources are left out; any other source is upper-cased, so
                    // "home" is logged as "HOME".
                    firebaseValue.PutString("PAGE_SOURCE", pageSource.ToUpper());
                }

                _FireBaseAnalytic.LogEvent("PAGE_VIEW", firebaseValue);
            }
        }

        public void TrackEvent(EventName eventName, EventKey eventKey, string eventValue)
        {
            if (Enable)
            {
                var firebaseValue = new Android.OS.Bundle();
                // EventKey.none logs the event with an empty parameter bundle.
                if (eventKey != EventKey.none)
                {
                    firebaseValue.PutString(eventKey.ToString(), eventValue);
                }
                
                // The event name is the enum member's name, e.g. a member named Login is logged as
                // "Login".
                _FireBaseAnalytic.LogEvent(eventName.ToString(), firebaseValue);
            }
        }
    }
}
