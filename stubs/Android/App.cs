// Stands in for Android's application framework (Mono.Android): Android.App, Android.Content,
// Android.OS, Android.Net, Android.Preferences, Android.Media and Android.Util as far as the app calls
// them, and AndroidX Core's FileProvider. Activities, intents and the app's lifecycle are carried out by the device (Device/Phone.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;
using Android.OS;
using AndroidDevice;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Color
        {
            public const int Transparent = 17170445;
        }
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
        public bool LargeHeap { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    public class Application : Context
    {
        internal static Application Current;
        readonly List<IActivityLifecycleCallbacks> _callbacks = new List<IActivityLifecycleCallbacks>();

        public Application()
        {
        }

        protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>The application's context: the running application object of the device.</summary>
        public static Context Context => Current ??= new Application();

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Add(callback);

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => _callbacks.Remove(callback);

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in Current?._callbacks.ToList() ?? new List<IActivityLifecycleCallbacks>())
                call(callback);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    /// <summary>
    /// An activity: the device creates it, runs its lifecycle and keeps it in the back stack (Phone).
    /// The base lifecycle methods tell the application's registered lifecycle callbacks, as Android does.
    /// </summary>
    public class Activity : Context
    {
        public Intent Intent { get; set; }

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        protected virtual void OnCreate(Bundle savedInstanceState) => Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnStart() => Application.Dispatch(c => c.OnActivityStarted(this));

        protected virtual void OnResume() => Application.Dispatch(c => c.OnActivityResumed(this));

        protected virtual void OnPause() => Application.Dispatch(c => c.OnActivityPaused(this));

        protected virtual void OnStop() => Application.Dispatch(c => c.OnActivityStopped(this));

        protected virtual void OnDestroy() => Application.Dispatch(c => c.OnActivityDestroyed(this));

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void Finish() => Phone.Current.Finish(this);

        internal void Create() => OnCreate(null);
        internal void Start() => OnStart();
        internal void Resume() => OnResume();
        internal void Pause() => OnPause();
        internal void Stop() => OnStop();
        internal void Destroy() => OnDestroy();
        internal void ActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class Service : Context
    {
    }

    public abstract class IntentService : Service
    {
        protected abstract void OnHandleIntent(Intent intent);
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title { get; private set; }
        internal string Text { get; private set; }
        internal PendingIntent ContentIntent { get; private set; }

        public class Builder
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            /// <summary>
            /// These three setters ignore their argument and store nothing, whereas Android's
            /// builder keeps the sound, icon and auto-cancel setting on the notification. Only
            /// title, text and content intent reach Notify's log.
            /// </summary>
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Notification Build() => _notification;
        }
    }

    /// <summary>Notifications go to the device log.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public static NotificationManager FromContext(Context context) => new NotificationManager();

        public void Notify(int id, Notification notification) => Phone.Log("NotificationManager", $"notify {id}: {notification.Title} | {notification.Text}");
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
    }

    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        internal Intent Intent { get; }

        /// <summary>
        /// requestCode and flags are ignored, and each call just wraps the intent in a new object.
        /// On Android, OneShot limits the pending intent to one send, and the request code tells
        /// apart pending intents made from equal intents.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public Context()
        {
        }

        protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Device;

        /// <summary>Broadcasts (the media scanner's) reach no receiver on this device; they go to the log.</summary>
        public virtual void SendBroadcast(Intent intent) => Phone.Log("Broadcast", intent.Action + " " + intent.Data);

        public virtual void StartActivity(Intent intent)
        {
            // As on Android: outside an activity the intent must ask for a new task.
            if (!(this is Android.App.Activity) && (intent.Flags & ActivityFlags.NewTask) == 0)
                throw new Android.Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            Phone.Current.StartActivity(intent);
        }

        public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        ClearTop = 67108864,
        NewTask = 268435456,
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        /// <summary>
        /// packageContext is ignored and only the activity type is kept, whereas on Android the
        /// context supplies the package of the component name.
        /// </summary>
        public Intent(Context packageContext, System.Type type)
        {
            Component = type;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        internal System.Type Component { get; }

        public Bundle Extras { get; private set; }

        Intent Put(string name, object value)
        {
            (Extras ??= new Bundle()).Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, long value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public string GetStringExtra(string name) => Extras?.GetString(name);

        /// <summary>
        /// On Android, setData clears any type set before and setType clears any data; here each
        /// setter leaves the other value as it was.
        /// </summary>
        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleTop = 1,
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Device = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics
        {
            Density = Phone.Density,
            WidthPixels = Phone.WidthPixels,
            HeightPixels = Phone.HeightPixels,
        };
    }

    public class ColorStateList : Java.Lang.Object
    {
        ColorStateList(Android.Graphics.Color color)
        {
            DefaultColor = color;
        }

        internal Android.Graphics.Color DefaultColor { get; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public class FileUriExposedException : Exception
    {
        public FileUriExposedException(string message) : base(message)
        {
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal void Put(string key, object value) => _values[key] = value;

        public void PutString(string key, string value) => _values[key] = value;

        public ICollection<string> KeySet() => _values.Keys.ToList();

        public object Get(string key) => _values.TryGetValue(key, out var value) ? value : null;

        public string GetString(string key) => Get(key) as string;
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device runs Android 10 (API 29).</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)29;
        }
    }

    /// <summary>The device's external storage is the folder EXTERNAL_STORAGE names, as on Android.</summary>
    public static class Environment
    {
        public static string DirectoryPictures => "Pictures";

        public static string DirectoryDownloads => "Download";

        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE") ?? "/sdcard");

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(Path.Combine(ExternalStorageDirectory.Path, type));
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, IParcelable
    {
        readonly string _uri;

        Uri(string uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public override string ToString() => _uri;
    }
}

namespace Android.Preferences
{
    /// <summary>Shared preferences kept in a file in the app's data folder ($HOME/shared_prefs).</summary>
    public static class PreferenceManager
    {
        /// <summary>
        /// The context is ignored, and every call returns a new object over the same fixed file,
        /// whereas Android names the default file after the app's package.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new SharedPreferences("default_preferences");

        sealed class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
        {
            readonly string _file;
            readonly Dictionary<string, JsonElement> _edits = new Dictionary<string, JsonElement>();
            readonly HashSet<string> _removed = new HashSet<string>();

            public SharedPreferences(string name)
            {
                _file = Path.Combine(System.Environment.GetEnvironmentVariable("HOME") ?? ".", "shared_prefs", name + ".json");
            }

            Dictionary<string, JsonElement> Load() => File.Exists(_file)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(_file))
                : new Dictionary<string, JsonElement>();

            T Get<T>(string key, T defValue) => Load().TryGetValue(key, out var value) ? value.Deserialize<T>() : defValue;

            public bool Contains(string key) => Load().ContainsKey(key);
            public ISharedPreferencesEditor Edit() => new SharedPreferences(Path.GetFileNameWithoutExtension(_file));
            public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
            public float GetFloat(string key, float defValue) => Get(key, defValue);
            public int GetInt(string key, int defValue) => Get(key, defValue);
            public string GetString(string key, string defValue) => Get(key, defValue);

            ISharedPreferencesEditor Put<T>(string key, T value)
            {
                _removed.Remove(key);
                _edits[key] = JsonSerializer.SerializeToElement(value);
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key)
            {
                _edits.Remove(key);
                _removed.Add(key);
                return this;
            }

            /// <summary>
            /// Android's commit does every removal first, whatever order the calls came in. Here
            /// Put and Remove undo each other, so the later call wins. A key that is put and then
            /// removed is removed here, while Android keeps the put value.
            /// </summary>
            public bool Commit()
            {
                var values = Load();
                foreach (var key in _removed)
                    values.Remove(key);
                foreach (var edit in _edits)
                    values[edit.Key] = edit.Value;
                Directory.CreateDirectory(Path.GetDirectoryName(_file));
                File.WriteAllText(_file, JsonSerializer.Serialize(values));
                return true;
            }
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2,
    }

    public static class RingtoneManager
    {
        /// <summary>
        /// The type is ignored and the notification sound URI is returned for every type, whereas
        /// Android returns the URI for the type asked.
        /// </summary>
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
}

namespace Android.Util
{
    public class AndroidRuntimeException : Exception
    {
        public AndroidRuntimeException(string message) : base(message)
        {
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>
    /// A content URI for a file under the external storage, the one root (named "external") that the app's
    /// Resources/xml/file_paths.xml declares; a file outside it is refused, as FileProvider does.
    /// </summary>
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var root = Path.GetFullPath(Android.OS.Environment.ExternalStorageDirectory.Path);
            var path = Path.GetFullPath(file.AbsolutePath);
            if (!path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                throw new ArgumentException("Failed to find configured root that contains " + path);
            var segments = Path.GetRelativePath(root, path).Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString);
            return Android.Net.Uri.Parse($"content://{authority}/external/{string.Join("/", segments)}");
        }
    }
}
