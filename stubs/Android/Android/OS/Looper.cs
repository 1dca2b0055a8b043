// Stand-in for Android.OS.Looper and Handler: a looper is a thread that runs posted work in order
// (each piece timed for StrictMode's slow calls);
// the main looper is the host's UI thread, started on first use, whose synchronization context
// posts to it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.Runtime;

namespace Android.OS
{
    [Register("android/os/Looper", DoNotGenerateAcw = true)]
    public sealed class Looper : Java.Lang.Object
    {
        static readonly Lazy<Looper> main = new Lazy<Looper>(() => Start("main"));
        [ThreadStatic] static Looper current;
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public static Looper MainLooper => main.Value;
        public static Looper MyLooper() => current;
        public Thread Thread { get; private set; }

        static Looper Start(string name)
        {
            var looper = new Looper();
            // As the Android runtime does, the main thread runs with a synchronization context
            // that posts to its looper.
            looper.Thread = new Thread(() => {
                SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
                looper.Run();
            }) { Name = name, IsBackground = true };
            looper.Thread.Start();
            return looper;
        }

        public static void Prepare()
        {
            if (current != null)
                throw new Java.Lang.RuntimeException("Only one Looper may be created per thread");
            current = new Looper { Thread = Thread.CurrentThread };
        }

        public static void Loop() => (current ?? throw new Java.Lang.RuntimeException("No Looper; Looper.prepare() wasn't called on this thread.")).Run();

        public void Quit() => queue.CompleteAdding();

        internal bool IsCurrentThread => Thread == Thread.CurrentThread;

        internal bool Enqueue(Action action)
        {
            try { queue.Add(action); return true; }
            catch (InvalidOperationException) { return false; }
        }

        void Run()
        {
            current = this;
            foreach (var action in queue.GetConsumingEnumerable())
                StrictMode.Time(action);
        }
    }

    /// <summary>The main thread's synchronization context: a post goes to the looper; a send from another thread waits until the looper has run it.</summary>
    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Looper looper;

        public LooperSynchronizationContext(Looper looper) { this.looper = looper; }

        public override void Post(SendOrPostCallback d, object state) => looper.Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (looper.IsCurrentThread) {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim()) {
                looper.Enqueue(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    [Register("android/os/Handler", DoNotGenerateAcw = true)]
    public class Handler : Java.Lang.Object
    {
        readonly Looper looper;

        public Handler() : this(Looper.MyLooper() ?? throw new Java.Lang.RuntimeException("Can't create handler inside thread that has not called Looper.prepare()")) { }
        public Handler(Looper looper) { this.looper = looper; }

        public Looper Looper => looper;
        public bool Post(Action action) => looper.Enqueue(action);
        public bool Post(Java.Lang.IRunnable runnable) => looper.Enqueue(runnable.Run);

    }

    /// <summary>Build values of the stand-in device: the host machine.</summary>
    public static class Build
    {
        public static string Manufacturer => "Generic";
        public static string Model => "Generic " + System.Environment.MachineName;
        public static string Device => System.Environment.MachineName;
        public static string Serial => "unknown";
        /// <summary>The ABI of the host's processor, as Android names it.</summary>
        public static string CpuAbi => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture switch {
            System.Runtime.InteropServices.Architecture.Arm64 => "arm64-v8a",
            System.Runtime.InteropServices.Architecture.Arm => "armeabi-v7a",
            System.Runtime.InteropServices.Architecture.X86 => "x86",
            _ => "x86_64",
        };

        public static class VERSION
        {
            public static string Release => System.Environment.OSVersion.Version.ToString();
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public enum BuildVersionCodes
    {
        JellyBean = 16,
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }
}
