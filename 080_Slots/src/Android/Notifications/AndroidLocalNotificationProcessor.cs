/*
 * Schedules local reminders as RTC alarms that broadcast to the reminder receiver, each under one
 * of four fixed request codes. Only the first four scheduled notifications are used; the rest are
 * dropped. Cancelling rebuilds the matching pending intents for all four codes.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Java.Util;
using Slots.Common.Notifications.Analytics;
using XLog;

namespace Slots.Android.Notifications
{
	public class AndroidLocalNotificationProcessor : Slots.Common.Notifications.Local.ILocalNotificationProcessor
	{
        private static readonly Logger Log = LogManager.Default.GetLogger(typeof(AndroidLocalNotificationProcessor).Name);
        private readonly Context _context;
		private readonly ILocalNotificationErrorEventStream _errorEventStream;
		private readonly AlarmManager _alarmManager;
		/// <summary>
		/// Cancel finds an alarm by request code and target receiver, so these codes must match
		/// between scheduling and cancelling.
		/// </summary>
		private static readonly int[] LocalNotificationIds = {2838, 2839, 2840, 2841};

		public AndroidLocalNotificationProcessor(Context context,
            ILocalNotificationErrorEventStream errorEventStream)
		{
			_context = context;
			_errorEventStream = errorEventStream;
			_alarmManager = (AlarmManager) _context.GetSystemService(Context.AlarmService);
		}

		public void CancelNotifications()
		{
			foreach (var localNotificationId in LocalNotificationIds)
			{
				var intent = new Intent(_context, typeof(ReminderBroadcastReceiver));
				// Immutable is added from SDK R onward. UpdateCurrent makes a reused code replace
				// the stored extras instead of keeping the old ones.
				var flags = Build.VERSION.SdkInt >= BuildVersionCodes.R
					? PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent
					: PendingIntentFlags.UpdateCurrent;

				var pendingIntent =
					PendingIntent.GetBroadcast(_context, localNotificationId, intent, flags);

				_alarmManager.Cancel(pendingIntent);
			}
		}

		public void ScheduleNotification(List<Slots.Common.Notifications.Local.ScheduledNotification> scheduledNotifications)
		{
			for (var i = 0; i < Math.Min(scheduledNotifications.Count, LocalNotificationIds.Length); ++i)
			{
				var calendar = Calendar.Instance;
				var notification = scheduledNotifications[i];
				var message = notification.LocalMessage;
				// Example: a start time 30 minutes ahead adds 1,800,000 ms to now. A start time
				// already past gives a delta that is not positive, so the alarm fires 10 seconds
				// from now instead.
				var currentTicks = notification.StartTime - DateTime.Now;
				
				calendar.TimeInMillis +=
					currentTicks.Ticks > 0 ? (long)currentTicks.TotalMilliseconds : 10000L;
				
				var flags = Build.VERSION.SdkInt >= BuildVersionCodes.R
					? PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent
					: PendingIntentFlags.UpdateCurrent;
				
				var intent = new Intent(_context, typeof(ReminderBroadcastReceiver));
				intent.PutExtras(message.ToBundle());
				var pendingIntent =
					PendingIntent.GetBroadcast(_context, LocalNotificationIds[i], intent, flags);
				
				try
				{
					if (notification.IsRepeated)
					{
						_alarmManager.SetInexactRepeating(AlarmType.Rtc, calendar.TimeInMillis,
							(long)notification.RepeatedInterval.TotalMilliseconds, pendingIntent);
					}
					else
					{
						_alarmManager.Set(AlarmType.Rtc, calendar.TimeInMillis, pendingIntent);
					}
				}
				catch (Exception ex)
				{
					// A failure is reported for that one notification, and the loop continues with
					// the next.
					_errorEventStream.ScheduleLocalNotificationError($"Failed to schedule notification {scheduledNotifications[i]}", ex);
				}
			}
		}
	}
}
