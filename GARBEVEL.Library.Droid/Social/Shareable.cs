using Android.Content;
using GARBEVEL.Library.Social;

namespace GARBEVEL.Library.Droid.Social
{
    /// <summary>
    /// Provides a means to share text, or data, to active social media sites.
    /// </summary>
    public abstract class Shareable : IShareable
    {
        /// <summary>
        /// The context of the app.
        /// </summary>
        protected readonly Context Context;

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Shareable"/> class.
        /// </summary>
        public Shareable()
        {
            // The context is captured at construction, so SharingCenter.ShareContext must be set
            // first.
            Context = SharingCenter.ShareContext;
        }

        /// <summary>
        /// Call the appropriate social media site.
        /// </summary>
        public virtual void Share()
        {
            // Starting from a non-activity context may need the new task flag, which these intents
            // do not add.
            Context.StartActivity(Intent);
        }

        /// <summary>
        /// Gets the intent.
        /// </summary>
        /// <value>The intent.</value>
        protected abstract Intent Intent { get; }
    }
}
