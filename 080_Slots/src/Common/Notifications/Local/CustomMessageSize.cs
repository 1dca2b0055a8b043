using Evtero.Ext;

namespace Slots.Common.Notifications.Local
{
	/// <summary>
	/// The custom view of a reminder; its text names the notification layout ("small", "big").
	/// </summary>
	public enum CustomMessageSize
	{
		[Value("hide")] Hide,
		[Value("small")] Small,
		[Value("big")] Big
	}
}
