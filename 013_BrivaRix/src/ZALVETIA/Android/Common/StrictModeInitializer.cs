/*
 * Enables Android StrictMode logging for development builds. The VM policy detects leaked
 * activities, closeable objects and registrations, and the thread policy detects every violation
 * it can check. Both policies log each violation. On API 28 and above, both also send violations
 * to a shared listener through an executor that runs each callback at once on the reporting
 * thread.
 */
using Android.OS;
using Java.Util.Concurrent;
using System.Diagnostics;

namespace ZALVETIA.Android.Common
{
    internal static class StrictModeInitializer
    {
        /// <summary>
        /// Conditional removes calls made where DEV_BUILD is undefined at the call site; the method
        /// body itself is still compiled.
        /// </summary>
        [Conditional("DEV_BUILD")]
        public static void Initialize()
        {
            var vmBuilder = new StrictMode.VmPolicy.Builder()
                                            .DetectActivityLeaks()
                                            .DetectLeakedClosableObjects()
                                            .DetectLeakedRegistrationObjects()
                                            .PenaltyLog();

            var threadBuilder = new StrictMode.ThreadPolicy.Builder()
                                                .DetectAll()
                                                .PenaltyLog();

            // PenaltyListener needs API 28, so older devices only log.
            if ((int)Build.VERSION.SdkInt >= 28)
            {
                var sameThreadExecutor = new SameThreadExecutor();
                var strictModeViolationListener = new StrictModeViolationListener();
                vmBuilder.PenaltyListener(sameThreadExecutor, strictModeViolationListener);
                threadBuilder.PenaltyListener(sameThreadExecutor, strictModeViolationListener);
            }

            StrictMode.SetVmPolicy(vmBuilder.Build());
            StrictMode.SetThreadPolicy(threadBuilder.Build());
        }

        /// <summary>
        /// Runs each command immediately on the calling thread and skips a null command.
        /// </summary>
        private sealed class SameThreadExecutor : Java.Lang.Object, IExecutor
        {
            public void Execute(Java.Lang.IRunnable command)
            {
                command?.Run();
            }
        }
    }
}
