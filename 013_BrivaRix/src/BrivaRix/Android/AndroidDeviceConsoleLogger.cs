/*
 * Sends the IDeviceConsoleLogger info and error calls, with tag and message unchanged, to
 * Android's logcat Log API.
 */
using ZALVETIA.Common.Analytics.Log;

namespace BrivaRix.Android
{
    public class AndroidDeviceConsoleLogger : IDeviceConsoleLogger
    {
        public void Info(string tag, string message)
        {
            global::Android.Util.Log.Info(tag, message);
        }

        public void Error(string tag, string message)
        {
            global::Android.Util.Log.Error(tag, message);
        }
    }
}
