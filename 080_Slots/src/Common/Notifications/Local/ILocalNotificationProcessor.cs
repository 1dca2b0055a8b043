using System.Collections.Generic;

namespace Slots.Common.Notifications.Local
{
	/// <summary>
	/// The platform's scheduler of local reminders.
	/// </summary>
	public interface ILocalNotificationProcessor
	{
		void CancelNotifications();

		void ScheduleNotification(List<ScheduledNotification> scheduledNotifications);
	}
}
