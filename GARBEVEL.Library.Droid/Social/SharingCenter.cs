using Android.Content;
using GARBEVEL.Library.Droid.Util;

namespace GARBEVEL.Library.Droid.Social
{
    /// <summary>
    /// Sharing Engine
    /// </summary>
    public class SharingCenter
    {
        /// <summary>
        /// Gets or sets the permission manager.
        /// </summary>
        /// <value>The permission manager.</value>
        public static IPermissionManager PermissionManager { get; set; }

        /// <summary>
        /// Gets or sets the share context.
        /// </summary>
        /// <value>The share context.</value>
        public static Context ShareContext { get; set; }
    }
}
