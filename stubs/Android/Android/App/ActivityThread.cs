// Stand-in for the host's side of an app's start (android.app.ActivityThread and the activity
// manager): Main reads the app's manifest from its package (AndroidManifest.xml in base.apk, in
// the app's base folder), makes the application class that <application> names and runs its
// OnCreate on the main looper, then starts the activity whose intent filter has the MAIN action
// and the LAUNCHER category; an intent that names an activity class starts it the same way. A
// class named in the manifest is the app's class whose [Application], [Activity],
// [BroadcastReceiver] or [Service] attribute gives that name, or whose .NET name it is.
// Screencap writes the frame that the shown GL surface draws next to a PNG file, as a device's
// screen capture does.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public static class ActivityThread
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        /// <summary>The started app's manifest (its package name, version).</summary>
        internal static XElement Manifest { get; private set; }

        /// <summary>Starts the app installed in the base folder (base.apk); returns its launcher
        /// activity once resumed. The extras go with the launch intent, as a shell's start command
        /// (am start -e) gives them.</summary>
        public static Activity Main(Bundle launchExtras = null)
        {
            using (var apk = ZipFile.OpenRead(Path.Combine(AppContext.BaseDirectory, "base.apk")))
            using (var manifest = (apk.GetEntry("AndroidManifest.xml") ?? throw new FileNotFoundException("base.apk holds no AndroidManifest.xml")).Open())
                return Main(XDocument.Load(manifest), launchExtras);
        }

        /// <summary>Starts the app that the manifest describes; returns its launcher activity once resumed.</summary>
        public static Activity Main(XDocument manifest, Bundle launchExtras = null)
        {
            var root = Manifest = manifest.Root;
            Context.packageName = (string)root.Attribute("package") ?? Context.packageName;
            var application = root.Element("application");
            var applicationName = (string)application?.Attribute(AndroidNs + "name");
            var launcher = application?.Elements("activity").FirstOrDefault(a => a.Elements("intent-filter").Any(f =>
                f.Elements("action").Any(e => (string)e.Attribute(AndroidNs + "name") == "android.intent.action.MAIN")
                && f.Elements("category").Any(e => (string)e.Attribute(AndroidNs + "name") == "android.intent.category.LAUNCHER")))
                ?? throw new ActivityNotFoundException("The manifest names no launcher activity");
            var activityType = FindType(Qualify((string)launcher.Attribute(AndroidNs + "name"))) ?? throw new ActivityNotFoundException("No class for " + (string)launcher.Attribute(AndroidNs + "name"));

            Activity activity = null;
            using (var started = new ManualResetEventSlim()) {
                Exception failure = null;
                Looper.MainLooper.Enqueue(() => {
                    try {
                        var app = applicationName == null ? new Application() : Create<Application>(FindType(Qualify(applicationName)) ?? throw new Java.Lang.RuntimeException("No class for " + applicationName));
                        app.OnCreate();
                        var intent = new Intent("android.intent.action.MAIN").AddCategory("android.intent.category.LAUNCHER");
                        intent.SetClassName(app, activityType.FullName);
                        if (launchExtras != null)
                            intent.PutExtras(launchExtras);
                        activity = Create<Activity>(activityType);
                        activity.Launch(intent, null, -1);
                    } catch (Exception e) {
                        failure = e;
                    } finally {
                        started.Set();
                    }
                });
                started.Wait();
                if (failure != null)
                    throw new InvalidOperationException("Unable to start activity " + activityType.FullName + ": " + failure.Message, failure);
            }
            return activity;
        }

        /// <summary>Writes the next frame that the shown GL surface draws to a PNG file; false if none is drawn in time.</summary>
        public static bool Screencap(string pngPath, TimeSpan timeout) => Android.Opengl.GLSurfaceView.CaptureShown(pngPath, timeout);

        static string Qualify(string name) => name.StartsWith(".") ? Context.packageName + name : name;

        /// <summary>Makes an app class as the runtime does: its default constructor, else the one that takes a Java handle.</summary>
        static T Create<T>(Type type) where T : class
        {
            if (type.GetConstructor(Type.EmptyTypes) != null)
                return (T)Activator.CreateInstance(type);
            return (T)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
        }

        /// <summary>The app's class that a manifest name names, from the loaded assemblies, then those of the base folder.</summary>
        internal static Type FindType(string name)
        {
            var found = AppDomain.CurrentDomain.GetAssemblies().Select(a => FindType(a, name)).FirstOrDefault(t => t != null);
            if (found != null)
                return found;
            var loaded = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).Select(a => a.GetName().Name).ToHashSet();
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll")) {
                if (loaded.Contains(Path.GetFileNameWithoutExtension(file)))
                    continue;
                Assembly assembly;
                try { assembly = Assembly.LoadFrom(file); } catch (BadImageFormatException) { continue; }
                if ((found = FindType(assembly, name)) != null)
                    return found;
            }
            return null;
        }

        static Type FindType(Assembly assembly, string name)
        {
            if (assembly.IsDynamic || !assembly.GetReferencedAssemblies().Any(r => r.Name == typeof(Activity).Assembly.GetName().Name))
                return null;
            Type[] types;
            try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.FirstOrDefault(t => t.FullName == name || ManifestName(t) == name
                || (t.Namespace != null && t.Namespace.ToLowerInvariant() + "." + t.Name == name));
        }

        static string ManifestName(Type type) =>
            type.GetCustomAttribute<ApplicationAttribute>()?.Name ?? type.GetCustomAttribute<ActivityAttribute>()?.Name
            ?? type.GetCustomAttribute<BroadcastReceiverAttribute>()?.Name;

        /// <summary>Starts the activity that an intent names on the main looper.</summary>
        internal static void Start(Context context, Intent intent, Activity caller, int requestCode)
        {
            var type = intent.ComponentType;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
                throw new ActivityNotFoundException("No Activity found to handle Intent { act=" + intent.Action + " dat=" + intent.Data + " }");
            Looper.MainLooper.Enqueue(() => Create<Activity>(type).Launch(intent, caller, requestCode));
        }
    }
}
