// Stand-in for java.util.concurrent.TimeUnit and java.util.zip.Inflater.
using System;
using Android.Runtime;

namespace Java.Util.Concurrent
{
    [Register("java/util/concurrent/TimeUnit", DoNotGenerateAcw = true)]
    public sealed class TimeUnit : Java.Lang.Enum
    {
        readonly long ticksPerUnit;
        TimeUnit(long ticksPerUnit) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer) { this.ticksPerUnit = ticksPerUnit; }

        /// <summary>
        /// Only this unit exists here, unlike java.util.concurrent.TimeUnit.
        /// </summary>
        public static TimeUnit Milliseconds { get; } = new TimeUnit(TimeSpan.TicksPerMillisecond);

        /// <summary>
        /// Past about 9.2e14 the tick product overflows here; Java's MILLISECONDS.toMillis returns
        /// the value unchanged.
        /// </summary>
        public long ToMillis(long duration) => duration * ticksPerUnit / TimeSpan.TicksPerMillisecond;
    }
}

namespace Java.Util.Zip
{
    [Register("java/util/zip/Inflater", DoNotGenerateAcw = true)]
    public class Inflater : Java.Lang.Object
    {
        public Inflater() : this(false) { }
        /// <summary>With nowrap, the input is raw deflate data without the zlib header.</summary>
        public Inflater(bool nowrap) { Nowrap = nowrap; }
        internal bool Nowrap { get; }
    }
}

namespace Java.Util.Concurrent
{
    [Register("java/util/concurrent/Callable", DoNotGenerateAcw = true)]
    public interface ICallable : IJavaObject
    {
    }

    [Register("java/util/concurrent/Executor", DoNotGenerateAcw = true)]
    public interface IExecutor : IJavaObject
    {
        void Execute(Java.Lang.IRunnable command);
    }

    [Register("java/util/concurrent/ExecutorService", DoNotGenerateAcw = true)]
    public interface IExecutorService : IExecutor
    {
    }
}
