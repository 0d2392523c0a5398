/*
 * Holds the GraphResponse passed to GraphCallback's event. FacebookLoginService reads its Error
 * and JSONObject.
 */
using Android.Runtime;
using Java.Lang;
using Xamarin.Facebook;

namespace GARBEVEL.Library.Droid.Services
{
    /// <summary>
    /// Graph response event arguments.
    /// </summary>
    public class GraphResponseEventArgs
    {
        public GraphResponse Response { get; private set; }

        public GraphResponseEventArgs(GraphResponse response)
        {
            Response = response;
        }
    }
}
