using System;

namespace Slots.Common.Notifications.Analytics
{
	/// <summary>
	/// Reports a local reminder that could not be scheduled.
	/// </summary>
	public interface ILocalNotificationErrorEventStream
	{
		void ScheduleLocalNotificationError(string message, Exception exception);
	}
}
