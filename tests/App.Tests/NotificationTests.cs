using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Slots.Android;
using Slots.Android.Common.Badges;
using Slots.Android.Notifications;
using Slots.Common.Notifications.Analytics;
using Slots.Common.Notifications.Local;

namespace App.Tests
{
    public class NotificationTests
    {
        private sealed class ErrorStream : ILocalNotificationErrorEventStream
        {
            public readonly List<string> Errors = new List<string>();

            public void ScheduleLocalNotificationError(string message, Exception exception) => Errors.Add(message);
        }

        [Fact]
        public void ScheduledReminderFiresItsReceiverWhichPostsTheNextText()
        {
            var context = Application.Context;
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

            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (manager.ActiveNotifications.Count == 0 && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }

            Assert.Empty(errors.Errors);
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

            Assert.Equal(0, provider.GetNextIndex(message, -1));
            Assert.Equal(1, provider.GetNextIndex(message, 0));
            Assert.Equal(0, provider.GetNextIndex(message, 1));
        }
    }
}
