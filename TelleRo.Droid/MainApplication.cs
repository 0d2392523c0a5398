/*
 * Application class registered under the Java name of the support-library MultiDexApplication. It
 * also tracks the foreground activity for the CurrentActivity plugin. Its JNI members and default
 * constructor create the Java peer through that class when the object is instantiated. After
 * OnCreate, the app's own lifecycle callbacks set CrossCurrentActivity.Current.Activity whenever
 * an activity is created, started or resumed. Other services read that property to reach the
 * current screen.
 */
using System;
using Android.App;
using Plugin.CurrentActivity;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Interop;

namespace TelleRo.Droid
{
    [Application(Debuggable = false, LargeHeap = true)]
    [Register("android/support/multidex/MultiDexApplication", DoNotGenerateAcw = true)]
	public class MainApplication : Application, Application.IActivityLifecycleCallbacks
	{
        /// <summary>
        /// Member table keyed to the MultiDexApplication Java class, used by the interop layer to
        /// find members of this type.
        /// </summary>
        internal static readonly JniPeerMembers _members = new XAPeerMembers("android/support/multidex/MultiDexApplication", typeof(MainApplication));

        internal static IntPtr java_class_handle;
        static IntPtr id_ctor;

        internal static IntPtr class_ref
        {
            get
            {
                // FindClass stores the class reference in java_class_handle, so later reads reuse
                // it instead of searching again.
                return JNIEnv.FindClass("android/support/multidex/MultiDexApplication", ref java_class_handle);
            }
        }

        protected override IntPtr ThresholdClass
        {
            get { return class_ref; }
        }

        protected override Type ThresholdType
        {
            get { return typeof(MainApplication); }
        }

        [Register(".ctor", "()V", "", DoNotGenerateAcw = true)]
        public MainApplication() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // A Java peer is already attached, so no new Java instance is created.
            if (Handle != IntPtr.Zero)
                return;

            // A managed subclass needs its own Java wrapper, so the instance is built from the
            // runtime type and not from the MultiDexApplication class.
            if (GetType() != typeof(MainApplication))
            {
                SetHandle(JNIEnv.StartCreateInstance(GetType(), "()V", new JValue[0]), JniHandleOwnership.TransferLocalRef);
                JNIEnv.FinishCreateInstance(Handle, "()V", new JValue[0]);
                return;
            }

            // The constructor method ID is looked up on first use and kept in id_ctor for later
            // instances.
            if (id_ctor == IntPtr.Zero)
                id_ctor = JNIEnv.GetMethodID(class_ref, "<init>", "()V");

            SetHandle(JNIEnv.StartCreateInstance(class_ref, id_ctor, new JValue[0]), JniHandleOwnership.TransferLocalRef);
            JNIEnv.FinishCreateInstance(Handle, class_ref, id_ctor, new JValue[0]);
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java instance; the handle is taken as given.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

		public override void OnCreate()
		{
            base.OnCreate();
            // Registering itself routes every activity lifecycle event to the callback methods
            // below.
            RegisterActivityLifecycleCallbacks(this);
		}

        public override void OnTerminate()
        {
            base.OnTerminate();
            // Removes the registration made in OnCreate.
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
            
        }

        public void OnActivityPaused(Activity activity)
        {
            
        }

        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
            
        }

        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
            
        }
    }
}
