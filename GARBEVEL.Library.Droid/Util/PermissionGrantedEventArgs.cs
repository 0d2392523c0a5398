using System;
namespace GARBEVEL.Library.Droid.Util
{
    /// <summary>
    /// Permission granted event arguments.
    /// </summary>
    public class PermissionGrantedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the permission.
        /// </summary>
        /// <value> The permission.</value>
        public string Permission { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="PermissionGrantedEventArgs"/> is granted.
        /// </summary>
        /// <value><c>true</c> if is granted; otherwise, <c>false</c>.</value>
        public bool IsGranted { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PermissionGrantedEventArgs"/> class.
        /// </summary>
        /// <param name="permission">Permission.</param>
        /// <param name="granted">If set to <c>true</c> granted.</param>
        public PermissionGrantedEventArgs(string permission, bool granted)
        {
            // Holds the permission name that was requested, compared by the listener against its
            // own.
            Permission = permission;
            // False when the user denied the permission; listeners must check it before acting.
            IsGranted = granted;
        }

    }
}
