using Android.Content;
using GARBEVEL.Library.Social;

namespace GARBEVEL.Library.Droid.Social
{
    /// <summary>
    /// A basic text which can be shared.
    /// </summary>
    public class ShareableText : Shareable, IShareableText
    {
        /// <summary>
        /// Gets the intent.
        /// </summary>
        /// <value>The intent.</value> 
        protected override Intent Intent
        {
            get
            {
                // Shared as plain text; a null Text sends an empty extra.
                return new Intent(Intent.ActionSend)
                    .SetType("text/plain")
                    .PutExtra(Intent.ExtraText, Text);
            }
        }
    }
}
