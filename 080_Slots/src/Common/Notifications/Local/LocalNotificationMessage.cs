using System;

namespace Slots.Common.Notifications.Local
{
	/// <summary>
	/// A local reminder: its title, the texts shown one after another, and the custom views that
	/// replace the plain text (a drawable by content name, or images from the cache by path).
	/// </summary>
	public class LocalNotificationMessage
	{
		public LocalNotificationMessage(string title, string[] messages, LocalMessageType messageType,
			CustomMessageSize customMessageSize, string customMessageContentName,
			string customMessageDynamicName, string customMessageDynamicCollapsedName)
		{
			Title = title;
			Messages = messages ?? Array.Empty<string>();
			MessageType = messageType;
			CustomMessageSize = customMessageSize;
			CustomMessageContentName = customMessageContentName;
			CustomMessageDynamicName = customMessageDynamicName;
			CustomMessageDynamicCollapsedName = customMessageDynamicCollapsedName;
		}

		public string Title { get; }

		public string[] Messages { get; }

		public LocalMessageType MessageType { get; }

		public int MessageTypeIndex => (int)MessageType;

		public string P1 { get; set; }

		public CustomMessageSize CustomMessageSize { get; }

		public int CustomMessageSizeIndex => (int)CustomMessageSize;

		public string CustomMessageContentName { get; }

		public string CustomMessageDynamicName { get; }

		public string CustomMessageDynamicCollapsedName { get; }

		/// <summary>
		/// Both images of the dynamic custom view are named.
		/// </summary>
		public bool HasCustomDynamicMessage => !string.IsNullOrEmpty(CustomMessageDynamicName)
			&& !string.IsNullOrEmpty(CustomMessageDynamicCollapsedName);

		public override string ToString() => $"{Title} ({Messages.Length} texts, {MessageType})";
	}
}
