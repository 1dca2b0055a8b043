// Stand-in for android.os.SystemClock: the host's time since it started.
namespace Android.OS
{
    public static class SystemClock
    {
        /// <summary>Milliseconds since the host started.</summary>
        public static long ElapsedRealtime() => System.Environment.TickCount64;
    }
}
