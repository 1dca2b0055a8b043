/*
 * Converts a local notification message to and from an Android bundle so it can travel in intent
 * extras between the scheduler, the reminder receiver and the opened activity. Both directions use
 * the same key constants. Renaming a key would make messages already held in pending alarms read
 * back with default values.
 */
using Android.OS;
using Slots.Common.Notifications.Local;

namespace Slots.Android.Notifications
{
	public static class LocalNotificationMessageExtensions
	{
		private const string KeyTitle = "Title";
		private const string KeyMessage = "Message";
		private const string KeyMessageType = "messagetype";
		private const string KeyP1 = "p1";
		private const string KeyCustomMessageSize = "customMessageSize";
		private const string KeyCustomMessageContentName = "customMessageContentName";
		private const string KeyCustomMessageDynamicName = "customMessageDynamicName";
		private const string KeyCustomMessageDynamicCollapsedName = "customMessageDynamicCollapsedName";

		public static Bundle ToBundle(this LocalNotificationMessage message)
		{
			if (message == null)
			{
				return null;
			}

			var bundle = new Bundle();
			bundle.PutString(KeyTitle, message.Title);
			bundle.PutStringArray(KeyMessage, message.Messages);
			bundle.PutInt(KeyMessageType, message.MessageTypeIndex);
			bundle.PutString(KeyP1, message.P1);
			bundle.PutInt(KeyCustomMessageSize, message.CustomMessageSizeIndex);
			bundle.PutString(KeyCustomMessageContentName, message.CustomMessageContentName);
			bundle.PutString(KeyCustomMessageDynamicName, message.CustomMessageDynamicName);
			bundle.PutString(KeyCustomMessageDynamicCollapsedName, message.CustomMessageDynamicCollapsedName);

			return bundle;
		}

		public static LocalNotificationMessage ToNotificationMessage(this Bundle bundle)
		{
			if (bundle == null)
			{
				return null;
			}
			
			var title = bundle.GetString(KeyTitle) ?? string.Empty;
			var messages = bundle.GetStringArray(KeyMessage) ?? new string[0];
			// A missing type int defaults to -1 and a missing size int to 0. Missing strings
			// become empty, and a missing message array becomes empty, which the receiver treats
			// as nothing to show. Only P1 stays null when absent.
			var messageType = bundle.ContainsKey(KeyMessageType) ? bundle.GetInt(KeyMessageType) : -1;
			var p1 = bundle.GetString(KeyP1);
			var customMessageSize = bundle.ContainsKey(KeyCustomMessageSize) ? bundle.GetInt(KeyCustomMessageSize) : 0;
			var customMessageContentName = bundle.GetString(KeyCustomMessageContentName) ?? string.Empty;
			var customMessageDynamicName = bundle.GetString(KeyCustomMessageDynamicName) ?? string.Empty;
			var customMessageDynamicCollapsedName = bundle.GetString(KeyCustomMessageDynamicCollapsedName) ?? string.Empty;
			
			// The ints are cast straight to enums, so a stored value outside the enum still
			// converts without error.
			return new LocalNotificationMessage(title, messages, (LocalMessageType) messageType, (CustomMessageSize) customMessageSize,
				customMessageContentName, customMessageDynamicName, customMessageDynamicCollapsedName) {
				P1 = p1
			};
		}
	}
}
