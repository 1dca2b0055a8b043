using System;

namespace Slots.Common.Notifications.Local
{
	/// <summary>
	/// A reminder to show at a local time, once or again after each interval.
	/// </summary>
	public class ScheduledNotification
	{
		public ScheduledNotification(LocalNotificationMessage localMessage, DateTime startTime, TimeSpan? repeatedInterval = null)
		{
			LocalMessage = localMessage;
			StartTime = startTime;
			RepeatedInterval = repeatedInterval ?? TimeSpan.Zero;
		}

		public LocalNotificationMessage LocalMessage { get; }

		public DateTime StartTime { get; }

		public TimeSpan RepeatedInterval { get; }

		public bool IsRepeated => RepeatedInterval > TimeSpan.Zero;

		public override string ToString() => $"{LocalMessage} at {StartTime:O}" + (IsRepeated ? $" every {RepeatedInterval}" : string.Empty);
	}
}
