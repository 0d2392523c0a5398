using System;

namespace GARBEVEL.Library.Droid.Util
{
    /// <summary>
    /// Asks the user for Android runtime permissions and tells the answer.
    /// </summary>
    public interface IPermissionManager
    {
        /// <summary>
        /// Raised with the permission asked for and whether the user granted it.
        /// </summary>
        event EventHandler<PermissionGrantedEventArgs> PermissionGranted;

        /// <summary>
        /// Requests the permission, e.g. "android.permission.WRITE_EXTERNAL_STORAGE".
        /// </summary>
        void RequestPermission(string permission);
    }
}
