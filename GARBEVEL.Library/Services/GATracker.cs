namespace GARBEVEL.Library.Services
{
    /// <summary>
    /// Google Analytics tracking; each platform sends the hits. Every hit carries the user's
    /// authentication status and language.
    /// </summary>
    public abstract class GATracker
    {
        public string TrackingID { get; set; }

        public string AuthStatus { get; set; }

        public string Language { get; set; }

        public abstract void TrackEvent(string category, string action, string label = "", long value = 0);

        public abstract void TrackException(string message, bool isFatal = true);

        public abstract void TrackPageView(string name);
    }
}
