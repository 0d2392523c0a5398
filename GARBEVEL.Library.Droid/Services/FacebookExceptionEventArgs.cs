/*
 * Carries the FacebookException from a failed SDK callback to .NET handlers. FacebookLoginService
 * reads its Message to fail the login task.
 */
using System;
using Java.Lang;
using Xamarin.Facebook;

namespace GARBEVEL.Library.Droid.Services
{
    /// <summary>
    /// Callback Exception Event Args
    /// </summary>
    public class FacebookExceptionEventArgs : EventArgs
    {
        public FacebookException Exception { get; private set; }

        public FacebookExceptionEventArgs(FacebookException exception)
        {
            Exception = exception;
        }
    }
}
