/*
 * Gives the base push settings the two dynamic-config keys for the Appboy FCM SDK key and sender
 * id, and adds no behaviour of its own.
 */
using Slots.Common.DeviceInfo;
using Slots.Common.Config;
using Slots.Common.Notifications.Remote;

namespace BrivaRix.Android.Common.Notifications
{
    public class AndroidAppBoyNotificationSettings : PushNotificationSettings
    {
        public AndroidAppBoyNotificationSettings(UserSettings userSettings, IDynamicConfig dynamicConfig)
            : base(userSettings, dynamicConfig, "other:appboy_sdk_key_fcm", "other:appboy_sender_id")
        {

        }
    }
}
