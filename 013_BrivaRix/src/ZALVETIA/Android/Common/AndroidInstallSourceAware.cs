/*
 * Reports the installer package name from the Android package manager. When none is recorded, it
 * returns the literal string "null" instead of a null reference.
 */
using Android.App;
using Slots.Common.DeviceInfo;

namespace ZALVETIA.Android.Common
{
    public class AndroidInstallSourceAware : IInstallSourceAware
    {
        private readonly Activity _activity;

        public AndroidInstallSourceAware(Activity activity)
        {
            _activity = activity;
        }

        public string GetInstallSource()
        {
            return _activity.PackageManager.GetInstallerPackageName(_activity.PackageName) ?? "null";
        }
    }
}
