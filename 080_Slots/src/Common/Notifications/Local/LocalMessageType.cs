namespace Slots.Common.Notifications.Local
{
	/// <summary>
	/// The kind of a local reminder; it travels with the alarm as its index.
	/// </summary>
	public enum LocalMessageType
	{
		Reminder
	}
}
