// Stand-in for Android.App.Application: the app's global context. The last application object made
// is the process's application, as the host makes one per process before anything else runs.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    [Register("android/app/Application", DoNotGenerateAcw = true)]
    public class Application : ContextWrapper
    {
        static Application current;

        public Application() { current = this; }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { current = this; }

        public static Context Context => current ?? new Application();

        public virtual void OnCreate() { }

        /// <summary>The process runs under the package's name, as the app's main process does.</summary>
        public static string ProcessName => Context.PackageName;

        static readonly System.Collections.Generic.List<IActivityLifecycleCallbacks> lifecycleCallbacks = new System.Collections.Generic.List<IActivityLifecycleCallbacks>();

        /// <summary>The callbacks hear each activity of the app resume and pause.</summary>
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (lifecycleCallbacks)
                lifecycleCallbacks.Add(callback);
        }

        internal static void TellActivityLifecycle(Activity activity, bool resumed)
        {
            IActivityLifecycleCallbacks[] callbacks;
            lock (lifecycleCallbacks)
                callbacks = lifecycleCallbacks.ToArray();
            foreach (var callback in callbacks)
            {
                if (resumed)
                    callback.OnActivityResumed(activity);
                else
                    callback.OnActivityPaused(activity);
            }
        }

        /// <summary>
        /// Only resume and pause are passed on to the callbacks here, unlike Android, whose
        /// interface also reports creation, start, stop, state saving and destruction.
        /// </summary>
        [Register("android/app/Application$ActivityLifecycleCallbacks", DoNotGenerateAcw = true)]
        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool Exported { get; set; }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Value { get; set; }
        public string Resource { get; set; }
    }
}
