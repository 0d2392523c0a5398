// Stands in for Android's Java bridge (Mono.Android): Java.Lang, Java.IO, Java.Interop, Android.Runtime
// and Org.Json as far as the app calls them. No Java VM exists; peers are plain .NET objects and JNI
// calls hand out numbered handles.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Threading;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public Object()
        {
        }

        protected Object(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
            Handle = javaReference;
        }

        public IntPtr Handle { get; private set; }

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => GetType();

        protected void SetHandle(IntPtr value, Android.Runtime.JniHandleOwnership transfer)
        {
            Handle = value;
        }

        /// <summary>
        /// Disposing does nothing in this stub and Handle keeps its value, unlike Mono.Android,
        /// where Dispose releases the Java reference and Handle becomes IntPtr.Zero.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Throwable : Exception
    {
        public Throwable(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public static string Separator => "/";

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public override string ToString() => Path;
    }
}

namespace Java.Interop
{
    public class JniPeerMembers
    {
        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            JniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
        }

        public string JniPeerTypeName { get; }

        public Type ManagedPeerType { get; }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
    }

    public struct JValue
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
            Name = name;
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string Signature { get; }
        public string Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    public class XAPeerMembers : Java.Interop.JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType)
        {
        }
    }

    /// <summary>The JNI calls a bound class makes: with no VM, each class, method and instance gets a fresh handle.</summary>
    public static class JNIEnv
    {
        static long _handles;

        static IntPtr NewHandle() => (IntPtr)Interlocked.Increment(ref _handles);

        public static IntPtr FindClass(string classname, ref IntPtr cachedJniClassHandle)
        {
            if (cachedJniClassHandle == IntPtr.Zero)
                cachedJniClassHandle = NewHandle();
            return cachedJniClassHandle;
        }

        public static IntPtr GetMethodID(IntPtr kls, string name, string signature) => NewHandle();

        public static IntPtr StartCreateInstance(Type type, string jniCtorSignature, params JValue[] constructorParameters) => NewHandle();

        public static IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId, params JValue[] constructorParameters) => NewHandle();

        public static void FinishCreateInstance(IntPtr instance, string jniCtorSignature, params JValue[] constructorParameters)
        {
        }

        public static void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId, params JValue[] constructorParameters)
        {
        }
    }

    /// <summary>Resource ids of the app are final here: there are no library resources to renumber.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            // This stub makes a plain .NET cast, which throws InvalidCastException for any object
            // not already a TResult, whereas Mono.Android's JavaCast checks the Java type and can
            // create a new TResult peer for the same Java object.
            return instance == null ? null : (TResult)instance;
        }
    }
}

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
        readonly JsonObject _json;

        /// <summary>
        /// Text that parses to something other than an object (such as an array) gives an empty
        /// object in this stub, while Android's JSONObject throws JSONException; text that doesn't
        /// parse at all throws System.Text.Json's JsonException.
        /// </summary>
        public JSONObject(string json) : this(JsonNode.Parse(json) as JsonObject)
        {
        }

        JSONObject(JsonObject json)
        {
            _json = json ?? new JsonObject();
        }

        public string OptString(string name)
        {
            // A property that holds JSON null gives "" in this stub, while Android's optString
            // turns JSONObject.NULL into "null".
            return _json.TryGetPropertyValue(name, out var value) && value != null
                ? (value is JsonValue v && v.TryGetValue(out string s) ? s : value.ToJsonString())
                : "";
        }

        public JSONObject OptJSONObject(string name)
        {
            return _json.TryGetPropertyValue(name, out var value) && value is JsonObject o ? new JSONObject(o) : null;
        }
    }
}
