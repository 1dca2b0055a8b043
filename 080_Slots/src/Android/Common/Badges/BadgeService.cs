using Android.Content;

namespace Slots.Android.Common.Badges
{
	/// <summary>
	/// The count of reminders posted since the player last opened the app, kept in the app's
	/// preferences: each posted reminder raises it, the activity's resume clears it.
	/// </summary>
	public class BadgeService : IBadgeService
	{
		private const string PreferencesName = "Badges";
		private const string CountKey = "BadgeCount";
		private static readonly object InstanceLock = new object();
		private static BadgeService _instance;
		private readonly ISharedPreferences _preferences;

		private BadgeService(Context context)
		{
			_preferences = context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);
		}

		public static BadgeService GetInstance(Context context)
		{
			lock (InstanceLock)
			{
				return _instance ??= new BadgeService(context.ApplicationContext ?? context);
			}
		}

		public int BadgeCount => _preferences.GetInt(CountKey, 0);

		public void IncrementBadgeCount() => Store(BadgeCount + 1);

		public void ResetBadgeCount() => Store(0);

		private void Store(int count)
		{
			_preferences.Edit().PutInt(CountKey, count).Apply();
		}
	}
}
