using Android.App;
using Slots.Common.Share;

namespace Slots.Android.Common.Share
{
    /// <summary>
    /// Shares through the activity's share sheet.
    /// </summary>
    public class AndroidShareCommunicator : IShareCommunicator
    {
        private readonly Activity _activity;

        public AndroidShareCommunicator(Activity activity)
        {
            _activity = activity;
        }
    }
}
