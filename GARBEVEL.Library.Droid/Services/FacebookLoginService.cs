/*
 * Logs in with Facebook on Android and returns a profile. The constructor registers one callback
 * with the SDK login manager, using the static callback manager set by Init. LoginAsync creates a
 * fresh TaskCompletionSource, starts the SDK login and awaits that source. On success the callback
 * runs a Graph request for the user's fields, then completes the task with the JSON reply and the
 * access token. SDK errors and Graph errors fault the task, and cancellation cancels it. The
 * shared _tcs field links each LoginAsync call to these callbacks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Widget;
using GARBEVEL.Library.Droid.Services;
using GARBEVEL.Library.Services;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;

[assembly: Xamarin.Forms.Dependency(typeof(GARBEVEL.Library.Droid.Services.FacebookLoginService))]

namespace GARBEVEL.Library.Droid.Services
{
    /// <summary>
    /// Provides a services to login using Facebook
    /// </summary>
    public class FacebookLoginService : Library.Services.FacebookLoginService
    {
        /// <summary>
        /// The manager for the login service
        /// </summary>
        static ICallbackManager CallbackManager;

        /// <summary>
        /// The task awaiting the result of the Facebook login
        /// </summary>
        TaskCompletionSource<FacebookProfile> _tcs;

        /// <summary>
        /// Must be called before any instance is created, because the constructor registers its
        /// callback with this manager.
        /// </summary>
        public static void Init(ICallbackManager callbackManager)
        {
            CallbackManager = callbackManager;
        }

        /// <summary>
        /// Sets up the login service
        /// </summary>
        public FacebookLoginService()
        {
            FacebookCallback<LoginResult> callback = new FacebookCallback<LoginResult>();
            callback.Success += (sender, ev) =>
            {
                LoginResult loginResult = ev.Result;

                GraphCallback graphCallback = new GraphCallback();
                graphCallback.RequestCompleted += (senderGraph, e) =>
                {
                    var error = e.Response.Error;

                    if (error != null)
                    {
                        // TrySetException does not throw if the task is already complete. The
                        // handler then returns without building a profile.
                        _tcs.TrySetException(new FacebookException(error.ErrorMessage));
                        return;
                    }
                    // OptString returns an empty string for a missing field instead of throwing,
                    // so fields absent from the reply come through empty.
                    Models.FacebookLogin login = new Models.FacebookLogin()
                    {
                        Email = e.Response.JSONObject.OptString("email"),
                        FirstName = e.Response.JSONObject.OptString("first_name"),
                        LastName = e.Response.JSONObject.OptString("last_name"),
                        Gender = e.Response.JSONObject.OptString("gender"),
                        Id = e.Response.JSONObject.OptString("id"),
                        Locale = e.Response.JSONObject.OptString("locale"),
                        Name = e.Response.JSONObject.OptString("name"),
                        Picture = new Models.Picture()
                        {
                            Data = new Models.Data()
                            {
                                IsSilhouette = false,
                                Url = e.Response.JSONObject.OptJSONObject("picture")
                                    .OptJSONObject("data").OptString("url")
                            }
                        }                           
                    };

                    // Permissions and token come from the login result captured by the outer
                    // handler, not from the Graph response.
                    FacebookProfile profile = new FacebookProfile()
                    {
                        Permissions = loginResult.AccessToken.Permissions,
                        Profile = login,
                        Token = loginResult.AccessToken.Token
                    };

                    _tcs.SetResult(profile);

                    return;
                };

                //Get the json data for some other info on this person
                var parameters = new Bundle();
                // The handler above reads these fields from the reply by name.
                parameters.PutString("fields", "gender,birthday,email,first_name,last_name,name,locale,location,picture");
                var request = new GraphRequest(loginResult.AccessToken, "me", parameters, HttpMethod.Get, graphCallback);
                // Runs asynchronously, so the task stays pending until graphCallback fires.
                request.ExecuteAsync();
            };
            callback.Error += (sender, ev) =>
                _tcs.TrySetException(new FacebookException(ev.Exception.Message));
            callback.Cancel += (sender, ev) =>
                _tcs.TrySetCanceled();
            LoginManager.Instance.RegisterCallback(CallbackManager, callback);
        }

        /// <summary>
        /// Asynchronously logs the user into Facebook.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="cancellationToken">Cancellation token.</param>
        public override async Task<FacebookProfile> LoginAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            _tcs = new TaskCompletionSource<FacebookProfile>();
            // Logging out first makes each call start a new login instead of reusing an existing
            // session.
            LoginManager.Instance.LogOut();
            // Forms.Context must be an Activity here, or the cast throws.
            Activity activity = (Activity)Xamarin.Forms.Forms.Context;
            LoginManager.Instance.LogInWithReadPermissions(activity, FacebookLoginService.Permissions);
           
            // Awaits whichever callback completes the source: a profile, a FacebookException, or a
            // cancellation, which is thrown here as TaskCanceledException.
            FacebookProfile profile = await _tcs.Task;
            
            _tcs = null;

            return profile;
        }
    }
}
