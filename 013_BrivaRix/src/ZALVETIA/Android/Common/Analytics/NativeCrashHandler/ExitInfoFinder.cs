/*
 * Finds the most recent recorded exit of this app's process through ActivityManager's historical
 * exit reasons. The lookup can be narrowed to one pid. Both methods return false below Android R,
 * where this API does not exist.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System.Linq;

namespace ZALVETIA.Android.Common.Analytics.NativeCrashHandler
{
    internal static class ExitInfoFinder
    {
        public static bool TryGetLastExitInfo(Context context, out ApplicationExitInfo? exitInfo, int? pid = null)
        {
            exitInfo = null;
            if (Build.VERSION.SdkInt < BuildVersionCodes.R)
            {
                return false;
            }
#pragma warning disable CA1416 // Validate platform compatibility
            var packageName = context.PackageName;
            // Null package, pid 0 and max 0 ask for every recorded exit of the caller's own
            // package.
            exitInfo = (context
                    .GetSystemService(Context.ActivityService) as ActivityManager)?
                .GetHistoricalProcessExitReasons(null, 0, 0)
                .Where(x => x.ProcessName == packageName && (pid == null || x.Pid == pid))
                .OrderByDescending(x => x.Timestamp)
                .FirstOrDefault();
#pragma warning restore CA1416 // Validate platform compatibility
            return exitInfo != null;
        }

        public static bool IsNativeCrash(this ApplicationExitInfo? exitInfo)
        {
#pragma warning disable CA1416 // Validate platform compatibility
            // A native crash or a kill by signal both count as a native crash.
            return Build.VERSION.SdkInt >= BuildVersionCodes.R
                && exitInfo != null
                && (exitInfo.Reason == ApplicationExitInfo.ReasonNativeCrash
                    || exitInfo.Reason == ApplicationExitInfo.ReasonSignaled);
#pragma warning restore CA1416 // Validate platform compatibility
        }
    }
}
