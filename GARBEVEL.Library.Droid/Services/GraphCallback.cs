/*
 * Turns a Graph request's Java callback into a .NET event, which FacebookLoginService handles.
 */
using System;
using Java.Lang;
using Xamarin.Facebook;

namespace GARBEVEL.Library.Droid.Services
{
    /// <summary>
    /// Callback for GraphRequests
    /// </summary>
    public class GraphCallback : Java.Lang.Object, GraphRequest.ICallback
    {
        /// <summary>
        /// Starts with an empty delegate, so raising it without subscribers does nothing.
        /// </summary>
        public event EventHandler<GraphResponseEventArgs> RequestCompleted = delegate {};

        public void OnCompleted(GraphResponse response)
        {
            RequestCompleted?.Invoke(this, new GraphResponseEventArgs(response));
        }
    }
}
