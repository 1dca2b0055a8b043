/*
 * Handles reminder intents on a background worker. It turns the extras into a notification message
 * and stops if that message has no texts or the notifications setting is off. Otherwise it picks
 * the next text index relative to the one stored last time, saves it, and posts a notification
 * that reopens the configured activity with the same message. The persisted index is the state
 * shared across runs, letting successive reminders rotate their text. The badge count is raised
 * just before each notification is posted.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Slots.Android.Common.Badges;
using Slots.Common.Notifications.Local;
using System;

namespace Slots.Android.Notifications
{
    [Service]
    public sealed class ReminderService : IntentService
    {
        /// <summary>
        /// Settings key holding the last shown text index between intents.
        /// </summary>
        private const string PrevMessageIndex = "PrevMessageIndexLocalNotification";

        private readonly LocalNotificationMessageIndexProvider _indexProvider = new LocalNotificationMessageIndexProvider();

        public ReminderService() : base("ReminderService")
        {
        }

        protected override void OnHandleIntent(Intent intent)
        {
            var message = intent.Extras.ToNotificationMessage();

            // With no texts there is nothing to index, so the reminder is dropped silently.
            if (message == null || message.Messages.Length == 0)
            {
                return;
            }

            var context = ApplicationContext;
            var userSettings = SettingsStorage.GetStorage(context);

            // Defaults to false, so nothing is shown until the setting has been stored as true.
            var notificationsEnabled = userSettings.Get("NotificationsEnabled", false);

            if (!notificationsEnabled)
            {
                return;
            }

            // -1 marks that no text has been shown yet.
            var prevIndex = userSettings.Get(PrevMessageIndex, -1);
            var index = _indexProvider.GetNextIndex(message, prevIndex);

            // Stored before posting, so the next reminder continues from this index.
            userSettings.Put(PrevMessageIndex, index);
            var messageBody = message.Messages[index];
            
            var nextIntent = new Intent();

            nextIntent.SetClassName(context, NotificationConstants.GetNotificationIntentClass(context));
            // The whole message is passed on, so the opened activity receives the same data.
            nextIntent.PutExtras(LocalNotificationMessageExtensions.ToBundle(message));

            var notificationIcon = context.Resources.GetIdentifier("icon", "drawable", context.PackageName);
            // Request code 0 with UpdateCurrent reuses one pending intent, replacing its extras
            // with the newest message.
            var activity = PendingIntent.GetActivity(
                   ApplicationContext,
                   0,
                   nextIntent,
                   PendingIntentFlags.UpdateCurrent);
            

            Notification notification;

            // Above API 15 the builder with an expandable big-text style is used. Older versions
            // fall back to the constructor and SetLatestEventInfo with the same sound, vibration
            // and auto-cancel behaviour.
            if ((int)Build.VERSION.SdkInt > 15)
            {
                var bigText = new Notification.BigTextStyle();
                bigText.SetBigContentTitle(message.Title)
                       .BigText(messageBody);

                var builder = new Notification.Builder(context);
                builder.SetSmallIcon(notificationIcon)
                       .SetContentIntent(activity)
                       .SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate)
                       .SetContentTitle(message.Title)
                       .SetContentText(messageBody)
                       .SetStyle(bigText)
                       .SetAutoCancel(true);

                notification = builder.Build();
            }
            else
            {
                notification = new Notification(notificationIcon, message.Title)
                {
                    Flags = NotificationFlags.AutoCancel,
                    Defaults = NotificationDefaults.Sound | NotificationDefaults.Vibrate
                };

                notification.SetLatestEventInfo(
                    context,
                    message.Title,
                    messageBody,
                    activity);
            }

            var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            var badgeService = BadgeService.GetInstance(context);
            badgeService.IncrementBadgeCount();
            // The tick count gives each notification its own id, so they stack instead of
            // replacing one another. The unchecked cast keeps only the low 32 bits.
            manager.Notify((int)DateTime.Now.Ticks, notification);
        }
    }
}
