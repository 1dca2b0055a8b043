// Stand-in for Android.Content's BroadcastReceiver, IntentFilter and the host's broadcast
// delivery: a broadcast goes, on the main looper, to the receivers registered with a filter that
// has its action, and to the receiver class it names; an implicit broadcast also reaches the
// receiver classes of the app that declare an intent filter with its action (the manifest's
// receivers, which the app's [BroadcastReceiver] and [IntentFilter] attributes declare).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    [Register("android/content/BroadcastReceiver", DoNotGenerateAcw = true)]
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        protected BroadcastReceiver(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract void OnReceive(Context context, Intent intent);
    }

    [Register("android/content/IntentFilter", DoNotGenerateAcw = true)]
    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();

        public IntentFilter() { }
        public IntentFilter(string action) { AddAction(action); }

        public void AddAction(string action) => actions.Add(action);
        public bool HasAction(string action) => actions.Contains(action);
        public int CountActions() => actions.Count;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Permission { get; set; }
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public int Priority { get; set; }
    }

    /// <summary>The host's broadcast queue.</summary>
    static class Broadcasts
    {
        static readonly List<(Context context, BroadcastReceiver receiver, IntentFilter filter)> registered = new List<(Context, BroadcastReceiver, IntentFilter)>();

        internal static void Register(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (registered)
                registered.Add((context, receiver, filter));
        }

        internal static void Unregister(BroadcastReceiver receiver)
        {
            lock (registered) {
                if (registered.RemoveAll(r => r.receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        internal static void Send(Context context, Intent intent)
        {
            var targets = new List<(Context, BroadcastReceiver)>();
            if (intent.ComponentType != null) {
                if (typeof(BroadcastReceiver).IsAssignableFrom(intent.ComponentType))
                    targets.Add((context.ApplicationContext, (BroadcastReceiver)Activator.CreateInstance(intent.ComponentType)));
            } else if (intent.Action != null) {
                lock (registered)
                    targets.AddRange(registered.Where(r => r.filter.HasAction(intent.Action)).Select(r => (r.context, r.receiver)));
                // Manifest receivers get implicit broadcasts here whatever their attributes say,
                // whereas from Android 8.0 most implicit broadcasts reach no receiver declared in
                // the manifest.
                foreach (var type in ManifestReceivers(intent.Action))
                    targets.Add((context.ApplicationContext, (BroadcastReceiver)Activator.CreateInstance(type)));
            }
            foreach (var (target, receiver) in targets)
                Looper.MainLooper.Enqueue(() => receiver.OnReceive(target, intent));
        }

        static IEnumerable<Type> ManifestReceivers(string action) =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(BroadcastReceiver).Assembly.GetName().Name))
                .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .Where(t => !t.IsAbstract && typeof(BroadcastReceiver).IsAssignableFrom(t)
                    && t.IsDefined(typeof(BroadcastReceiverAttribute), false)
                    && t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
    }
}
