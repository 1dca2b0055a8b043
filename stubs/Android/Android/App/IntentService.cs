// Stand-in for Android.App's Service and IntentService: starting a service names its class; an
// intent service handles each intent it is started with on its own worker thread, one at a time.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Exported { get; set; }
    }

    [Register("android/app/Service", DoNotGenerateAcw = true)]
    public abstract class Service : ContextWrapper
    {
        protected Service() { }
        protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal abstract void Start(Intent intent);
    }

    [Register("android/app/IntentService", DoNotGenerateAcw = true)]
    public abstract class IntentService : Service
    {
        readonly BlockingCollection<Intent> intents = new BlockingCollection<Intent>();

        protected IntentService(string name)
        {
            new Thread(() => { foreach (var intent in intents.GetConsumingEnumerable()) OnHandleIntent(intent); }) { Name = "IntentService[" + name + "]", IsBackground = true }.Start();
        }

        protected abstract void OnHandleIntent(Intent intent);

        internal override void Start(Intent intent) => intents.Add(intent);
    }
}
