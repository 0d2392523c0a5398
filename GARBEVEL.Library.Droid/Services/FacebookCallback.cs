/*
 * Adapts the Facebook SDK's Java callback interface to .NET events. When the SDK calls OnSuccess,
 * OnError or OnCancel, the matching event is raised, and a success result is cast to TResult
 * first. FacebookLoginService subscribes to these events with LoginResult.
 */
using System;
using Android.Runtime;
using Java.Lang;
using Xamarin.Facebook;

namespace GARBEVEL.Library.Droid.Services
{
    /// <summary>
    /// Handles callbacks from the Facebook SDK
    /// </summary>
    public class FacebookCallback<TResult> : Java.Lang.Object, IFacebookCallback where TResult :
    Java.Lang.Object
    {
        public event EventHandler<FacebookCallbackEventArgs<TResult>> Success;
        public event EventHandler<FacebookExceptionEventArgs> Error;
        public event EventHandler Cancel;

        public void OnSuccess(Java.Lang.Object result)
        {
            // JavaCast turns the SDK's untyped Java object into TResult. If nothing has
            // subscribed, the null-conditional call raises nothing.
            Success?.Invoke(this, new FacebookCallbackEventArgs<TResult>(result.JavaCast<TResult>()));
        }

        public void OnError(FacebookException error)
        {
            Error?.Invoke(this, new FacebookExceptionEventArgs(error));
        }

        public void OnCancel()
        {
            Cancel?.Invoke(this, new EventArgs());
        }
    }

    /// <summary>
    /// Facebook callback event arguments
    /// </summary>
    public class FacebookCallbackEventArgs<TResult> : EventArgs where TResult : Java.Lang.Object
    {
        public TResult Result { get; private set; }

        public FacebookCallbackEventArgs(TResult result)
        {
            Result = result;
        }
    }
}
