/*
 * Android broadcast receiver, registered under a fixed Java name, that routes Braze push intents
 * by their action. A notification-received action is only logged. A notification-opened action is
 * passed with the original context and intent to
 * BrazeNotificationUtils.RouteUserWithNotificationOpenedIntent. Any other action is logged and
 * ignored.
 */
using Android.App;
using Android.Content;
using Com.Braze.Push;
using XLog;

namespace ZALVETIA.Android.Common.Notifications.Remote.Appboy
{
    [BroadcastReceiver(Name = "brivarix.android.common.notifications.remote.appboy.AndroidAppboyPushBroadcastReceiver")]
    public class AndroidAppboyPushBroadcastReceiver : BroadcastReceiver
    {
        protected static readonly Logger Log = LogManager.Default.GetLogger<AndroidAppboyPushBroadcastReceiver>();

        public override void OnReceive(Context context, Intent intent)
        {
            const string pushReceivedAction = "com.braze.push.intent.NOTIFICATION_RECEIVED";
            const string pushOpenedAction = "com.braze.push.intent.NOTIFICATION_OPENED";

            var action = intent.Action;
            Log.Debug(string.Format("Received intent with action {0}",
                action));
            // Equals is called on the constant, so a null intent action falls through to the
            // ignore branch instead of throwing.
            if (pushReceivedAction.Equals(action))
            {
                Log.Debug("Received push notification.");
            }
            else if (pushOpenedAction.Equals(action))
            {
                BrazeNotificationUtils.RouteUserWithNotificationOpenedIntent(context, intent);
            }
            else
            {
                Log.Debug(string.Format("Ignoring intent with unsupported action {0}",
                    action));
            }
        }
    }
}
