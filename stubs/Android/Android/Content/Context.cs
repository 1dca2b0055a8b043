// Stand-in for Android.Content.Context and ContextWrapper on a host with no Android OS: the
// package name is the entry assembly's, preferences live in this process, system services are
// those of a plain stand-in device, and starting an activity runs its lifecycle on the main looper.
// The app's files live under the host user's local application data, in the package's folder.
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
        public const string ActivityService = "activity";
        public const string AudioService = "audio";
        public const string ClipboardService = "clipboard";
        public const string SensorService = "sensor";
        public const string VibratorService = "vibrator";
        public const string InputMethodService = "input_method";
        public const string AlarmService = "alarm";
        public const string NotificationService = "notification";
        public const string WifiService = "wifi";

        internal static string packageName = (Assembly.GetEntryAssembly()?.GetName().Name ?? "app").ToLowerInvariant();

        protected Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual string PackageName => packageName;
        public virtual Context ApplicationContext => Application.Context;
        public virtual ContentResolver ContentResolver => ContentResolver.Device;
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Device;
        public virtual Android.Content.Res.AssetManager Assets => Android.Content.Res.AssetManager.Device;
        public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Device;
        public virtual Android.Content.PM.ApplicationInfo ApplicationInfo => PackageManager.GetPackageInfo(PackageName, 0).ApplicationInfo;

        public virtual Java.IO.File FilesDir
        {
            get {
                var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                var path = System.IO.Path.Combine(root.Length > 0 ? root : System.IO.Path.GetTempPath(), PackageName, "files");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name) {
                case TelephonyService: return TelephonyManager.Device;
                case ConnectivityService: return ConnectivityManager.Device;
                case ActivityService: return ActivityManager.Device;
                case AudioService: return Android.Media.AudioManager.Device;
                case ClipboardService: return ClipboardManager.Device;
                case SensorService: return Android.Hardware.SensorManager.Device;
                case VibratorService: return Android.OS.Vibrator.Device;
                case InputMethodService: return Android.Views.InputMethods.InputMethodManager.Device;
                case AlarmService: return AlarmManager.Device;
                case NotificationService: return NotificationManager.Device;
                case WifiService: return Android.Net.Wifi.WifiManager.Device;
                // Any other name gives null here, including names Android does serve, such as
                // location or window, so code that asks for such a service gets nothing on this
                // host.
                default: return null;
            }
        }

        public virtual void StartActivity(Intent intent) => ActivityThread.Start(this, intent, null, -1);

        /// <summary>Registers a receiver for the broadcasts whose action the filter has; no broadcast is sticky here.</summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Broadcasts.Register(this, receiver, filter);
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Broadcasts.Unregister(receiver);

        public virtual void SendBroadcast(Intent intent) => Broadcasts.Send(this, intent);

        /// <summary>Starts the service class that the intent names and hands it the intent.</summary>
        public virtual ComponentName StartService(Intent service)
        {
            // An intent that names no service class gives null here, whereas Android 5.0 and later
            // throws IllegalArgumentException for an implicit service intent.
            if (service.ComponentType == null || !typeof(Service).IsAssignableFrom(service.ComponentType))
                return null;
            ((Service)Activator.CreateInstance(service.ComponentType)).Start(service);
            return new ComponentName(this, service.ComponentType);
        }
    }

    [Register("android/content/ContextWrapper", DoNotGenerateAcw = true)]
    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The context this one wraps: on this host each wrapper is its own base.</summary>
        public Context BaseContext => this;
    }

    [Register("android/content/ComponentName", DoNotGenerateAcw = true)]
    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type) { PackageName = context.PackageName; ClassName = type.FullName; }
        public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }

        public string PackageName { get; }
        public string ClassName { get; }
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

        readonly System.Collections.Generic.List<(Android.Net.Uri uri, bool descendants, Android.Database.ContentObserver observer)> observers = new System.Collections.Generic.List<(Android.Net.Uri, bool, Android.Database.ContentObserver)>();

        public void RegisterContentObserver(Android.Net.Uri uri, bool notifyForDescendants, Android.Database.ContentObserver observer)
        {
            lock (observers)
                observers.Add((uri, notifyForDescendants, observer));
        }

        public void UnregisterContentObserver(Android.Database.ContentObserver observer)
        {
            lock (observers)
                observers.RemoveAll(o => o.observer == observer);
        }

        /// <summary>Tells the observers of a URI, or of one above it that asked for descendants, that it changed.</summary>
        public void NotifyChange(Android.Net.Uri uri, Android.Database.ContentObserver observer)
        {
            System.Collections.Generic.List<Android.Database.ContentObserver> told;
            lock (observers)
                told = observers.FindAll(o => o.uri.Equals(uri) || (o.descendants && uri.ToString().StartsWith(o.uri.ToString().TrimEnd('/') + "/")))
                    .ConvertAll(o => o.observer);
            foreach (var each in told)
                if (each != observer || each.DeliverSelfNotifications())
                    each.DispatchChange(each == observer);
        }

        ContentResolver()
        {
            // A new android_id is drawn each time the process starts here, so it differs between
            // runs, whereas on Android it stays the same for an app across restarts until a
            // factory reset.
            Settings["android_id"] = Guid.NewGuid().ToString("N").Substring(0, 16);
            Settings["device_name"] = Environment.MachineName;
        }
    }
}

namespace Android.Content
{
    /// <summary>The stand-in device's clipboard: one text for every app of the process.</summary>
    [Register("android/content/ClipboardManager", DoNotGenerateAcw = true)]
    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Device = new ClipboardManager();
        public string Text { get; set; }
    }
}

namespace Android.App
{
    /// <summary>The memory of the stand-in device is the host's, as the runtime sees it.</summary>
    [Register("android/app/ActivityManager", DoNotGenerateAcw = true)]
    public partial class ActivityManager : Java.Lang.Object
    {
        internal static readonly ActivityManager Device = new ActivityManager();

        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            var info = GC.GetGCMemoryInfo();
            outInfo.TotalMem = info.TotalAvailableMemoryBytes;
            outInfo.AvailMem = Math.Max(0, info.TotalAvailableMemoryBytes - info.MemoryLoadBytes);
        }

        [Register("android/app/ActivityManager$MemoryInfo", DoNotGenerateAcw = true)]
        public class MemoryInfo : Java.Lang.Object
        {
            public long TotalMem { get; set; }
            public long AvailMem { get; set; }
        }
    }
}

namespace Android.Hardware
{
    /// <summary>The sensors of the stand-in device: it has none, so no listener is ever registered.</summary>
    [Register("android/hardware/SensorManager", DoNotGenerateAcw = true)]
    public class SensorManager : Java.Lang.Object
    {
        internal static readonly SensorManager Device = new SensorManager();

        public Sensor GetDefaultSensor(SensorType type) => null;

        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriodUs) => false;

        public void UnregisterListener(ISensorEventListener listener) { }
    }
}

namespace Android.OS
{
    /// <summary>The vibrator of the stand-in device: it has none, so vibrating does nothing.</summary>
    [Register("android/os/Vibrator", DoNotGenerateAcw = true)]
    public class Vibrator : Java.Lang.Object
    {
        internal static readonly Vibrator Device = new Vibrator();

        public bool HasVibrator => false;

        public void Vibrate(long milliseconds) { }

        public void Cancel() { }
    }
}
