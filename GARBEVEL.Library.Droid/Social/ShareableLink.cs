using System;
using Android.Content;
using GARBEVEL.Library.Social;

[assembly: Xamarin.Forms.Dependency(typeof(GARBEVEL.Library.Droid.Social.ShareableLink))]

namespace GARBEVEL.Library.Droid.Social
{
    /// <summary>
    /// A URI which can be shared.
    /// </summary>
    public class ShareableLink : Shareable, IShareableLink
    {
        /// <summary>
        /// Gets or sets the link.
        /// </summary>
        /// <value>The link.</value>
        public Uri Link { get; set; }

        /// <summary>
        /// Gets the intent.
        /// </summary>
        /// <value>The intent.</value>
        protected override Intent Intent
        {
            get
            {
                // The text becomes the subject and the link the body.
                return new Intent(Intent.ActionSend)
                    .SetType("text/plain")
                    .PutExtra(Intent.ExtraSubject, Text)
                    .PutExtra(Intent.ExtraText, Link.ToString());
            }
        }
    }
}
