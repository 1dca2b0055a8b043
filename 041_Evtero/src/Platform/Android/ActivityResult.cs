using Android.App;
using Android.Content;

namespace Evtero.Platform.Android
{
    /// <summary>
    /// The result of an Activity sent by the OS.
    /// </summary>
    public struct ActivityResult
    {
        /// <summary>
        /// Request code of activity.
        /// </summary>
        public int RequestCode;
        /// <summary>
        /// Result code of activity.
        /// </summary>
        public Result ResultCode;
        /// <summary>
        /// Additional data of activity.
        /// </summary>
        public Intent Data;
    }
}
