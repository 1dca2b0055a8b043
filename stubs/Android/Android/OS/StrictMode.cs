// Stand-in for Android.OS.StrictMode: thread and VM policies, set per thread and for the process.
// Of Android's checks the stand-in host makes one: on a looper thread whose policy detects all (or
// custom slow calls), each posted piece of work that holds the thread longer than
// SlowCallMilliseconds is a slow call, handed to the policy's penalty listener
// through its executor, as StrictMode.noteSlowCall reports one. A penalty log goes to standard error.
using System;
using System.Diagnostics;
using Android.OS.Strictmode;
using Android.Runtime;
using Java.Util.Concurrent;

namespace Android.OS
{
    public static class StrictMode
    {
        /// <summary>How long a posted piece of work may hold a looper thread before it counts as a slow call.</summary>
        public const int SlowCallMilliseconds = 500;

        [ThreadStatic] static ThreadPolicy threadPolicy;
        static VmPolicy vmPolicy;

        [Register("android/os/StrictMode$OnThreadViolationListener", DoNotGenerateAcw = true)]
        public interface IOnThreadViolationListener : IJavaObject
        {
            void OnThreadViolation(Violation v);
        }

        [Register("android/os/StrictMode$OnVmViolationListener", DoNotGenerateAcw = true)]
        public interface IOnVmViolationListener : IJavaObject
        {
            void OnVmViolation(Violation v);
        }

        public static void SetThreadPolicy(ThreadPolicy policy) => threadPolicy = policy;
        public static ThreadPolicy GetThreadPolicy() => threadPolicy ?? new ThreadPolicy.Builder().Build();
        public static void SetVmPolicy(VmPolicy policy) => vmPolicy = policy;
        public static VmPolicy GetVmPolicy() => vmPolicy ?? new VmPolicy.Builder().Build();

        /// <summary>Reports a slow call on this thread to its policy, if that detects slow calls.</summary>
        public static void NoteSlowCall(string name)
        {
            var policy = threadPolicy;
            if (policy == null || !policy.DetectsSlowCalls)
                return;
            var violation = new CustomViolation(name);
            if (policy.Log)
                Console.Error.WriteLine("StrictMode policy violation: " + violation.Message);
            if (policy.Listener != null)
                policy.Executor.Execute(new Java.Lang.Runnable(() => policy.Listener.OnThreadViolation(violation)));
        }

        /// <summary>Runs a looper's piece of work and notes it as a slow call if it held the thread too long.</summary>
        internal static void Time(Action work)
        {
            var clock = Stopwatch.StartNew();
            work();
            if (clock.ElapsedMilliseconds > SlowCallMilliseconds && threadPolicy != null)
                NoteSlowCall("main-thread work held the looper for " + clock.ElapsedMilliseconds + " ms");
        }

        [Register("android/os/StrictMode$ThreadPolicy", DoNotGenerateAcw = true)]
        public sealed class ThreadPolicy : Java.Lang.Object
        {
            internal bool DetectsSlowCalls, Log;
            internal IExecutor Executor;
            internal IOnThreadViolationListener Listener;

            [Register("android/os/StrictMode$ThreadPolicy$Builder", DoNotGenerateAcw = true)]
            public sealed class Builder : Java.Lang.Object
            {
                readonly ThreadPolicy policy = new ThreadPolicy();

                public Builder DetectAll() { policy.DetectsSlowCalls = true; return this; }
                public Builder DetectCustomSlowCalls() { policy.DetectsSlowCalls = true; return this; }
                public Builder PenaltyLog() { policy.Log = true; return this; }

                public Builder PenaltyListener(IExecutor executor, IOnThreadViolationListener listener)
                {
                    policy.Executor = executor ?? throw new Java.Lang.NullPointerException("executor must not be null");
                    policy.Listener = listener ?? throw new Java.Lang.NullPointerException("listener must not be null");
                    return this;
                }

                public ThreadPolicy Build() => policy;
            }
        }

        /// <summary>The process's policy: the leaks it would look for need a Java heap, which the host has not.</summary>
        [Register("android/os/StrictMode$VmPolicy", DoNotGenerateAcw = true)]
        public sealed class VmPolicy : Java.Lang.Object
        {
            internal IExecutor Executor;
            internal IOnVmViolationListener Listener;

            [Register("android/os/StrictMode$VmPolicy$Builder", DoNotGenerateAcw = true)]
            public sealed class Builder : Java.Lang.Object
            {
                readonly VmPolicy policy = new VmPolicy();

                public Builder DetectActivityLeaks() => this;
                public Builder DetectLeakedClosableObjects() => this;
                public Builder DetectLeakedRegistrationObjects() => this;
                public Builder PenaltyLog() => this;

                public Builder PenaltyListener(IExecutor executor, IOnVmViolationListener listener)
                {
                    policy.Executor = executor;
                    policy.Listener = listener;
                    return this;
                }

                public VmPolicy Build() => policy;
            }
        }
    }
}

namespace Android.OS.Strictmode
{
    [Register("android/os/strictmode/Violation", DoNotGenerateAcw = true)]
    public abstract class Violation : Java.Lang.Throwable
    {
        protected Violation(string message) : base(message) { }

        public Java.Lang.Class Class => new Java.Lang.Class(GetType());
        public override string ToString() => GetType().FullName.Replace("Android.OS.Strictmode", "android.os.strictmode") + ": " + Message;
    }

    [Register("android/os/strictmode/CustomViolation", DoNotGenerateAcw = true)]
    public sealed class CustomViolation : Violation
    {
        public CustomViolation(string name) : base(name) { }
    }
}

namespace Java.Lang
{
    [Register("java/lang/Class", DoNotGenerateAcw = true)]
    public sealed class Class : Object
    {
        readonly Type type;
        internal Class(Type type) { this.type = type; }
        public Class(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        public string SimpleName => type?.Name;
        public string Name => type?.FullName;
    }
}
