/*
 * Holds intent action and activity class names written with an @PACKAGE_NAME@ placeholder. The
 * getters return them with the placeholder replaced by the context's package name, so the names
 * follow the package the app runs under.
 */
using Android.Content;

namespace Slots.Android.Notifications
{
	public static class NotificationConstants
	{
		public const string IntentPushRegistered = "@PACKAGE_NAME@.intent.PUSH_REGISTERED";
		public const string IntentPushMessage = "@PACKAGE_NAME@.intent.PUSH_RECEIVED";
		public const string NotificationIntentClass = "@PACKAGE_NAME@.BrivaRix";

		public static string GetIntentPushRegistered(Context context)
		{
			return IntentPushRegistered.Replace("@PACKAGE_NAME@", context.PackageName);
		}

		public static string GetIntentPushMessage(Context context)
		{
			return IntentPushMessage.Replace("@PACKAGE_NAME@", context.PackageName);
		}

		public static string GetNotificationIntentClass(Context context)
		{
			return NotificationIntentClass.Replace("@PACKAGE_NAME@", context.PackageName);
		}
	}
}
