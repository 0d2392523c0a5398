// Stands in for Google Play services, Firebase, the Facebook SDK and Plugin.CurrentActivity as far as
// the app calls them. Analytics and messaging keep their state and write to the device log. Facebook is
// the device's sign-in service: the account is the setting FACEBOOK_TOKEN (and FACEBOOK_EMAIL); a login
// returns through the activity's OnActivityResult to the registered callback, and with no account set
// the user cancels it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidDevice;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        Context AppContext { get; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivity();

        sealed class CurrentActivity : ICurrentActivity
        {
            public Activity Activity { get; set; }
            public Context AppContext => Application.Context;
        }
    }
}

namespace Android.Gms.Common
{
    public sealed class ConnectionResult
    {
        public const int Success = 0;
    }

    /// <summary>The device has Google Play services.</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        /// <summary>
        /// Every error code is reported as not resolvable here, and GetErrorString gives "error "
        /// plus the number, while Google Play services treats codes such as a missing service as
        /// resolvable and names each code.
        /// </summary>
        public bool IsUserResolvableError(int errorCode) => false;

        public string GetErrorString(int errorCode) => "error " + errorCode;
    }
}

namespace Android.Gms.Analytics
{
    public class GoogleAnalytics : Java.Lang.Object
    {
        internal int DispatchPeriod { get; private set; }

        /// <summary>
        /// Each call makes a new instance, while Google Play services returns one shared
        /// GoogleAnalytics; the dispatch period set here is only stored, since Tracker.Send writes
        /// each hit to the log at once.
        /// </summary>
        public static GoogleAnalytics GetInstance(Context context) => new GoogleAnalytics();

        public void SetLocalDispatchPeriod(int dispatchPeriodInSeconds) => DispatchPeriod = dispatchPeriodInSeconds;

        public Tracker NewTracker(string trackingId) => new Tracker(trackingId);
    }

    /// <summary>Hits go to the device log.</summary>
    public class Tracker : Java.Lang.Object
    {
        readonly string _trackingId;
        string _screenName;

        internal Tracker(string trackingId)
        {
            _trackingId = trackingId;
        }

        internal bool ExceptionReporting { get; private set; }

        public void EnableExceptionReporting(bool enable) => ExceptionReporting = enable;

        public void SetScreenName(string screenName) => _screenName = screenName;

        public void Send(IDictionary<string, string> hit) =>
            Phone.Log("GoogleAnalytics", $"{_trackingId} screen={_screenName} " + string.Join(" ", hit.Select(p => p.Key + "=" + p.Value)));
    }
}

namespace Android.Gms.Analytics.HitBuilders
{
    public abstract class HitBuilder<T> where T : HitBuilder<T>
    {
        protected readonly Dictionary<string, string> Hit = new Dictionary<string, string>();

        protected HitBuilder(string type)
        {
            Hit["&t"] = type;
        }

        protected T Set(string key, string value)
        {
            Hit[key] = value;
            return (T)this;
        }

        public T SetCustomDimension(int index, string dimension) => Set("&cd" + index, dimension);

        public IDictionary<string, string> Build() => new Dictionary<string, string>(Hit);
    }

    public class EventBuilder : HitBuilder<EventBuilder>
    {
        public EventBuilder() : base("event")
        {
        }

        public EventBuilder SetCategory(string category) => Set("&ec", category);
        public EventBuilder SetAction(string action) => Set("&ea", action);
        public EventBuilder SetLabel(string label) => Set("&el", label);
        public EventBuilder SetValue(long value) => Set("&ev", value.ToString());
    }

    public class ExceptionBuilder : HitBuilder<ExceptionBuilder>
    {
        public ExceptionBuilder() : base("exception")
        {
        }

        public ExceptionBuilder SetDescription(string description) => Set("&exd", description);
        public ExceptionBuilder SetFatal(bool fatal) => Set("&exf", fatal ? "1" : "0");
    }

    public class ScreenViewBuilder : HitBuilder<ScreenViewBuilder>
    {
        public ScreenViewBuilder() : base("screenview")
        {
        }
    }
}

namespace Firebase
{
    public class FirebaseOptions : Java.Lang.Object
    {
        public string ApiKey { get; private set; }
        public string ApplicationId { get; private set; }
        public string GcmSenderId { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly FirebaseOptions _options = new FirebaseOptions();

            public Builder SetApiKey(string apiKey)
            {
                _options.ApiKey = apiKey;
                return this;
            }

            public Builder SetApplicationId(string applicationId)
            {
                _options.ApplicationId = applicationId;
                return this;
            }

            public Builder SetGcmSenderId(string gcmSenderId)
            {
                _options.GcmSenderId = gcmSenderId;
                return this;
            }

            /// <summary>
            /// Build hands out the builder's own options object, so setters called after Build
            /// still change it, unlike Firebase, where Build makes a separate FirebaseOptions.
            /// </summary>
            public FirebaseOptions Build() => _options;
        }
    }

    public class FirebaseApp : Java.Lang.Object
    {
        static readonly List<FirebaseApp> Apps = new List<FirebaseApp>();

        FirebaseApp(FirebaseOptions options)
        {
            Options = options;
        }

        internal FirebaseOptions Options { get; }

        public static IList<FirebaseApp> GetApps(Context context) => Apps.ToList();

        /// <summary>
        /// Each call adds another app to the list, while Firebase throws IllegalStateException when
        /// the default app is already initialized.
        /// </summary>
        public static FirebaseApp InitializeApp(Context context, FirebaseOptions options)
        {
            var app = new FirebaseApp(options);
            Apps.Add(app);
            return app;
        }
    }
}

namespace Firebase.Analytics
{
    /// <summary>Events go to the device log.</summary>
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        public static FirebaseAnalytics GetInstance(Context context) => new FirebaseAnalytics();

        public void LogEvent(string name, Bundle parameters) =>
            Phone.Log("FirebaseAnalytics", name + " " + string.Join(" ", parameters?.KeySet().Select(k => k + "=" + parameters.Get(k)) ?? new string[0]));
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token { get; private set; } = Guid.NewGuid().ToString("N");

        public string GetToken(string authorizedEntity, string scope) => Token;

        /// <summary>
        /// Deleting a token does nothing here, so GetToken keeps giving the same value, whereas
        /// Firebase invalidates the token; GetToken also ignores the entity and scope that Firebase
        /// issues tokens for.
        /// </summary>
        public void DeleteToken(string authorizedEntity, string scope)
        {
        }

        public void DeleteInstanceId() => Token = Guid.NewGuid().ToString("N");
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        readonly HashSet<string> _topics = new HashSet<string>();

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public void SubscribeToTopic(string topic) => _topics.Add(topic);

        public void UnsubscribeFromTopic(string topic) => _topics.Remove(topic);
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Bundle _extras;

        public RemoteMessage(Bundle extras)
        {
            _extras = extras ?? new Bundle();
        }

        public string MessageId => _extras.GetString("google.message_id");

        public long SentTime => _extras.Get("google.sent_time") is long time ? time : 0;

        public string CollapseKey => _extras.GetString("collapse_key");

        public Notification GetNotification() =>
            _extras.GetString("gcm.notification.title") == null && _extras.GetString("gcm.notification.body") == null ? null : new Notification(_extras);

        public class Notification : Java.Lang.Object
        {
            internal Notification(Bundle extras)
            {
                Title = extras.GetString("gcm.notification.title");
                Body = extras.GetString("gcm.notification.body");
            }

            public string Title { get; }
            public string Body { get; }
        }
    }

    public class FirebaseMessagingService : Service
    {
        /// <summary>A message intent becomes a RemoteMessage of its extras.</summary>
        public virtual void HandleIntent(Intent intent) => OnMessageReceived(new RemoteMessage(intent.Extras));

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}

namespace Xamarin.Facebook
{
    public class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string token, ICollection<string> permissions)
        {
            Token = token;
            Permissions = permissions;
        }

        public string Token { get; }

        public ICollection<string> Permissions { get; }
    }

    public class FacebookException : Java.Lang.Throwable
    {
        public FacebookException(string message) : base(message)
        {
        }
    }

    public class FacebookRequestError : Java.Lang.Object
    {
        internal FacebookRequestError(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }
    }

    public sealed class HttpMethod : Java.Lang.Object
    {
        public static HttpMethod Get { get; } = new HttpMethod();
    }

    public interface ICallbackManager : IJavaObject
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();
    }

    /// <summary>Hands an activity result to the callback registered for its request code.</summary>
    sealed class CallbackManager : Java.Lang.Object, ICallbackManager
    {
        readonly Dictionary<int, Action<int, Intent>> _callbacks = new Dictionary<int, Action<int, Intent>>();

        internal void Register(int requestCode, Action<int, Intent> callback) => _callbacks[requestCode] = callback;

        public bool OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (!_callbacks.TryGetValue(requestCode, out var callback))
                return false;
            callback(resultCode, data);
            return true;
        }
    }

    public interface IFacebookCallback : IJavaObject
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public class GraphRequestAsyncTask : Java.Lang.Object
    {
    }

    public class GraphResponse : Java.Lang.Object
    {
        internal GraphResponse(Org.Json.JSONObject json, FacebookRequestError error)
        {
            JSONObject = json;
            Error = error;
        }

        public Org.Json.JSONObject JSONObject { get; }

        public FacebookRequestError Error { get; }
    }

    /// <summary>
    /// A Graph API request. "me" answers, on the main loop, the requested fields of the device's Facebook
    /// account (FACEBOOK_TOKEN, FACEBOOK_EMAIL; the name is the e-mail's local part); another token gets an error.
    /// </summary>
    public class GraphRequest : Java.Lang.Object
    {
        readonly AccessToken _accessToken;
        readonly string _graphPath;
        readonly Bundle _parameters;
        readonly ICallback _callback;

        public GraphRequest(AccessToken accessToken, string graphPath, Bundle parameters, HttpMethod httpMethod, ICallback callback)
        {
            _accessToken = accessToken;
            _graphPath = graphPath;
            _parameters = parameters;
            _callback = callback;
        }

        public GraphRequestAsyncTask ExecuteAsync()
        {
            Phone.Current.Loop.Post(() => _callback?.OnCompleted(Answer()));
            return new GraphRequestAsyncTask();
        }

        GraphResponse Answer()
        {
            var token = System.Environment.GetEnvironmentVariable("FACEBOOK_TOKEN");
            if (string.IsNullOrEmpty(token) || _accessToken?.Token != token)
                return new GraphResponse(null, new FacebookRequestError("Invalid OAuth access token."));
            if (_graphPath != "me")
                return new GraphResponse(null, new FacebookRequestError("Unknown path components: /" + _graphPath));
            var email = System.Environment.GetEnvironmentVariable("FACEBOOK_EMAIL") ?? "";
            var name = email.Split('@')[0];
            // Unlike the Graph API, which gives the account's own id, the id here is the first
            // eight bytes of the token's SHA-256, read by BitConverter, modulo 10^18, so a token
            // always maps to the same id of at most 18 digits.
            var id = (BitConverter.ToUInt64(SHA256.HashData(Encoding.UTF8.GetBytes(token)), 0) % 1_000_000_000_000_000UL).ToString();
            var known = new Dictionary<string, JsonNode>
            {
                ["email"] = email,
                ["name"] = name,
                ["first_name"] = name,
                ["last_name"] = "",
                ["picture"] = new JsonObject { ["data"] = new JsonObject { ["is_silhouette"] = true, ["url"] = $"https://graph.facebook.com/{id}/picture" } },
            };
            var json = new JsonObject { ["id"] = id };
            // A requested field missing from the table is silently left out of the answer, while
            // the Graph API answers a nonexistent field with an error.
            foreach (var field in (_parameters?.GetString("fields") ?? "").Split(','))
                if (known.TryGetValue(field.Trim(), out var value))
                    json[field.Trim()] = value;
            return new GraphResponse(new Org.Json.JSONObject(json.ToJsonString()), null);
        }

        public interface ICallback : IJavaObject
        {
            void OnCompleted(GraphResponse response);
        }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken accessToken)
        {
            AccessToken = accessToken;
        }

        public AccessToken AccessToken { get; }
    }

    /// <summary>
    /// Logs in with the device's Facebook account: the login screen returns to the activity's
    /// OnActivityResult (request code 64206, as the SDK's), which the app hands to its callback manager.
    /// </summary>
    public class LoginManager : Java.Lang.Object
    {
        const int LoginRequestCode = 64206;
        LoginResult _result;

        public static LoginManager Instance { get; } = new LoginManager();

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            ((CallbackManager)callbackManager).Register(LoginRequestCode, (resultCode, data) =>
            {
                // Any outcome other than Ok with a stored result ends in OnCancel, so this stub
                // never calls OnError, while the Facebook SDK calls it when a login fails.
                if (resultCode == (int)Result.Ok && _result != null)
                    callback.OnSuccess(_result);
                else
                    callback.OnCancel();
            });
        }

        public void LogOut() => _result = null;

        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
        {
            var token = System.Environment.GetEnvironmentVariable("FACEBOOK_TOKEN");
            _result = string.IsNullOrEmpty(token) ? null : new LoginResult(new AccessToken(token, permissions.ToList()));
            Phone.Log("Facebook", _result == null ? "no account on the device: login cancelled" : "logged in");
            Phone.Current.Loop.Post(() => activity.ActivityResult(LoginRequestCode, _result == null ? Result.Canceled : Result.Ok, null));
        }
    }
}
