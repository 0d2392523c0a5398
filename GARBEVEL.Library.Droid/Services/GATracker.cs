using Android.Gms.Analytics;
using Android.Gms.Analytics.HitBuilders;

namespace GARBEVEL.Library.Droid.Services
{
    /// <summary>
    /// Google Analytics tracker
    /// </summary>
    public class GATracker : Library.Services.GATracker
    {
        /// <summary>
        /// The tracker object 
        /// </summary>
        static Tracker _tracker;

        /// <summary>
        /// Gets the tracker.
        /// </summary>
        /// <value>The tracker.</value>
        public Tracker Tracker
        {
            get
            {
                // The tracker is static and built once; if the first attempt returned null because
                // no context was set, it is retried on the next access.
                if (_tracker == null)
                {
                    // Hits are dispatched from local storage every 30 seconds.
                    _tracker = GATrackingCenter.GetTracker(TrackingID, 30);
                }
                return _tracker;
            }
        }

        /// <summary>
        /// Tracks an event.
        /// </summary>
        /// <param name="category">Category.</param>
        /// <param name="action">Action.</param>
        /// <param name="label">Label.</param>
        /// <param name="value">Value.</param>
        public override void TrackEvent(string category, string action, string label = "", long value = 0)
        {
            EventBuilder builder = new EventBuilder();
            builder.SetCategory(category);
            builder.SetAction(action);
            builder.SetLabel(label);
            builder.SetValue(value);
            // Dimension 1 carries the auth status and dimension 2 the language; every hit in this
            // class sets both with the same indexes, so they must stay matched with the analytics
            // property setup.
            builder.SetCustomDimension(1, AuthStatus);
            builder.SetCustomDimension(2, Language);
            // If the tracker is null because no context was set, this throws.
            Tracker.Send(builder.Build());
        }

        /// <summary>
        /// Track an exception.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="isFatal">If set to <c>true</c> the exception is fatal.</param>
        public override void TrackException(string message, bool isFatal = true)
        {
            ExceptionBuilder builder = new ExceptionBuilder();
            builder.SetDescription(message);
            builder.SetFatal(isFatal);
            builder.SetCustomDimension(1, AuthStatus);
            builder.SetCustomDimension(2, Language);
            Tracker.Send(builder.Build());
        }

        /// <summary>
        /// Track a page view.
        /// </summary>
        /// <param name="name">Name.</param>
        public override void TrackPageView(string name)
        {
            ScreenViewBuilder screenBuilder = new ScreenViewBuilder();
            screenBuilder.SetCustomDimension(1, AuthStatus);
            screenBuilder.SetCustomDimension(2, Language);
            // The screen name is set on the shared tracker, so it also applies to any later hits
            // until changed.
            Tracker.SetScreenName(name);
            Tracker.Send(screenBuilder.Build());
        }
    }
}
