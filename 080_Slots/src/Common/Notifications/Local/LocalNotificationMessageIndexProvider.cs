namespace Slots.Common.Notifications.Local
{
	/// <summary>
	/// Which of a reminder's texts to show: the one after the text shown last time, from the first
	/// again once past the end (or when none was shown yet, -1).
	/// </summary>
	public class LocalNotificationMessageIndexProvider
	{
		public int GetNextIndex(LocalNotificationMessage message, int prevIndex)
		{
			var next = prevIndex + 1;
			return next >= 0 && next < message.Messages.Length ? next : 0;
		}
	}
}
