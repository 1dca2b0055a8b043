// Stand-in for Android.Content.Context and ContextWrapper on a host with no Android OS: the
// package name is the entry assembly's, preferences live in this process, system services are
// those of a plain stand-in device, and starting an activity runs its lifecycle on the main looper.
using System;
using System.Reflection;
using Android.App;
using Android.Runtime;
using Android.Telephony;
using Android.Net;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
        Append = 32768,
    }

    [Register("android/content/Context", DoNotGenerateAcw = true)]
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string TelephonyService = "phone";

        static readonly string packageName = (Assembly.GetEntryAssembly()?.GetName().Name ?? "app").ToLowerInvariant();

        protected Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual string PackageName => packageName;
        public virtual Context ApplicationContext => Application.Context;
        public virtual ContentResolver ContentResolver => ContentResolver.Device;
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Device;

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name) {
                case TelephonyService: return TelephonyManager.Device;
                case ConnectivityService: return ConnectivityManager.Device;
                default: return null;
            }
        }

        public virtual void StartActivity(Intent intent) => ActivityThread.Start(this, intent, null, -1);
    }

    [Register("android/content/ContextWrapper", DoNotGenerateAcw = true)]
    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Register("android/content/ActivityNotFoundException", DoNotGenerateAcw = true)]
    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    /// <summary>The settings store of the stand-in device (android_id and the device name).</summary>
    [Register("android/content/ContentResolver", DoNotGenerateAcw = true)]
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Device = new ContentResolver();
        internal readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> Settings = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

        ContentResolver()
        {
            Settings["android_id"] = Guid.NewGuid().ToString("N").Substring(0, 16);
            Settings["device_name"] = Environment.MachineName;
        }
    }
}
