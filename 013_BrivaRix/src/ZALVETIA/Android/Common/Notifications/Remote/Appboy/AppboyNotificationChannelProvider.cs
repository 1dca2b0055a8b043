/*
 * Returns the app's default Android notification channel for Appboy pushes, creating it on first
 * use with lights, vibration and a white light colour. Below Android O (API 26), where
 * notification channels do not exist, it returns null.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace ZALVETIA.Android.Common.Notifications.Remote.Appboy
{
    public static class AppboyNotificationChannelProvider
    {
        private const string DefaultChannelId = "lantavex_appboy_notification_channel";

        public static NotificationChannel GetDefaultChannel(Context context)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                return null;
            }

            var manager = (NotificationManager) context.GetSystemService(Context.NotificationService);

            // An existing channel is returned as it is, so changing the settings below has no
            // effect on a channel that was already created.
            var channel = manager.GetNotificationChannel(DefaultChannelId);
            if (channel != null)
                return channel;

            channel = new NotificationChannel(DefaultChannelId, "Default BrivaRix Appboy", NotificationImportance.Default)
            {
                Description = "Default notification channel used for Appboy push notifications",
                LightColor = Color.White
            };

            channel.EnableLights(true);
            channel.EnableVibration(true);
            channel.SetVibrationPattern(new[] { 1000L, 1000L });
            manager.CreateNotificationChannel(channel);

            return channel;
        }
    }
}
