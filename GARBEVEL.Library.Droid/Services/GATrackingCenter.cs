using Android.Content;
using Android.Gms.Analytics;

namespace GARBEVEL.Library.Droid.Services
{
    /// <summary>
    /// GATracking Engine
    /// </summary>
    public class GATrackingCenter
    {
        /// <summary>
        /// Gets or sets the tracker context.
        /// </summary>
        /// <value>The tracker context.</value>
        public static Context TrackerContext { get; set; }

        /// <summary>
        /// Gets the tracker.
        /// </summary>
        /// <returns>The tracker.</returns>
        /// <param name="trackingId">Tracking identifier.</param>
        /// <param name="dispatchPeriod">Dispatch period.</param>
        public static Tracker GetTracker(string trackingId, int dispatchPeriod)
        {
            // Without a context no tracker can be built, so callers get null and must cope with
            // it.
            if (TrackerContext == null)
                return null;
            
            // The application context is used so the analytics instance does not hold on to a
            // short-lived activity.
            GoogleAnalytics analytics = GoogleAnalytics.GetInstance(TrackerContext.ApplicationContext);
            analytics.SetLocalDispatchPeriod(dispatchPeriod);

            // Each call creates a new tracker; callers should cache the result rather than call
            // this repeatedly.
            Tracker tracker = analytics.NewTracker(trackingId);
            tracker.EnableExceptionReporting(true);

            return tracker;
        }
    }
}
