/*
 * Checks the app's local notifications on the device in three tests. A scheduled reminder must
 * reach its receiver and be posted with its first text and a badge. The index provider must cycle
 * through a message's texts. Starting the app must ask for the notification permission and record
 * that it asked. The first two tests call the notification classes directly, while the third
 * starts the whole app and waits on its shared preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Slots.Android;
using Slots.Android.Common.Badges;
using Slots.Android.Notifications;
using Slots.Common.Notifications.Analytics;
using Slots.Common.Notifications.Local;
using StandIns;

namespace App.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// Records the message of each scheduling error so the test can assert that none occurred;
        /// the exception itself is dropped.
        /// </summary>
        private sealed class ErrorStream : ILocalNotificationErrorEventStream
        {
            public readonly List<string> Errors = new List<string>();

            public void ScheduleLocalNotificationError(string message, Exception exception) => Errors.Add(message);
        }

        [Fact]
        public void ScheduledReminderFiresItsReceiverWhichPostsTheNextText()
        {
            var context = Application.Context;
            // Settings and system state are reset first: notifications are enabled, active
            // notifications are cleared and the badge count starts at zero, so the later Single
            // check and the badge count of 1 see only this test's reminder.
            SettingsStorage.GetStorage(context).Put("NotificationsEnabled", true);
            var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            manager.CancelAll();
            var badges = BadgeService.GetInstance(context);
            badges.ResetBadgeCount();
            var errors = new ErrorStream();
            var processor = new AndroidLocalNotificationProcessor(context, errors);
            var message = new LocalNotificationMessage("Free coins", new[] { "Collect them", "They wait" },
                LocalMessageType.Reminder, CustomMessageSize.Hide, string.Empty, string.Empty, string.Empty);

            processor.ScheduleNotification(new List<ScheduledNotification> { new ScheduledNotification(message, DateTime.Now.AddMilliseconds(300)) });

            // The reminder fires 300 ms ahead, and this separate UTC deadline gives it up to 10
            // seconds, polled every 50 ms; a timeout falls through to the assertions, which then
            // report the failure.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (manager.ActiveNotifications.Count == 0 && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }

            Assert.Empty(errors.Errors);
            // The first of the two texts is expected on the first post.
            var posted = Assert.Single(manager.ActiveNotifications.Values);
            Assert.Equal("Free coins", posted.Title);
            Assert.Equal("Collect them", posted.Text);
            Assert.Equal(1, badges.BadgeCount);
        }

        [Fact]
        public void NextIndexRotatesThroughTheTexts()
        {
            var provider = new LocalNotificationMessageIndexProvider();
            var message = new LocalNotificationMessage("t", new[] { "a", "b" }, LocalMessageType.Reminder,
                CustomMessageSize.Hide, null, null, null);

            // With two texts the index wraps: -1 gives 0, 0 gives 1, and 1 goes back to 0.
            Assert.Equal(0, provider.GetNextIndex(message, -1));
            Assert.Equal(1, provider.GetNextIndex(message, 0));
            Assert.Equal(0, provider.GetNextIndex(message, 1));
        }

        [Fact]
        public async Task The_sessions_first_lobby_asks_for_the_notifications_permission_and_keeps_that_it_asked()
        {
            const string Permission = "android.permission.POST_NOTIFICATIONS";
            await using var servers = await StandInServers.StartAsync(0, System.IO.Directory.CreateTempSubdirectory().FullName);
            // A device that has not been asked yet (the stand-in device's preferences live as long as the test run).
            Application.Context.GetSharedPreferences("PREFERENCE_ACCESS", FileCreationMode.Private).Edit().Remove(Permission).Apply();
            var (activity, _) = await StartedApp.StartAsync(servers);
            try
            {
                var asked = activity.GetSharedPreferences("PREFERENCE_ACCESS", FileCreationMode.Private);
                // The key reads true by default, so the loop waits up to 300 × 100 ms = 30 s for
                // the app to store false under the permission's name, which is how it records that
                // it asked.
                for (var i = 0; i < 300 && asked.GetBoolean(Permission, true); i++)
                    await Task.Delay(100);
                Assert.False(asked.GetBoolean(Permission, true));
            }
            finally
            {
                // Finishing in finally keeps a failed run from leaving the app running into the
                // next test.
                activity.Finish();
            }
        }
    }
}
