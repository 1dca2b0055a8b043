/*
 * Parameter keys used in event bundles: DefaultEventParametersProvider adds the common ones to
 * every event, and each Log method adds its own.
 */
namespace CampaignMetrics.Constants
{
    public static class Parameters
    {
        public const string AchievementId = "achievement_id";
        public const string AchievementName = "achievement_name";
        public const string Currency = "currency";
        public const string DeviceName = "device_name";
        public const string DurationWithinLevelInSeconds = "duration_within_level_in_seconds";
        public const string EventId = "event_id";
        public const string GameClientVersion = "game_client_version";
        public const string Level = "level";
        public const string LevelName = "level_name";
        public const string OsName = "os_name";
        public const string OsVersion = "os_version";
        public const string ProductId = "product_id";
        public const string Quantity = "quantity";
        public const string SessionId = "session_id";
        /// <summary>
        /// Filled from Version.Value, not from the game client.
        /// </summary>
        public const string SdkVersion = "sdk_version";
        public const string Subscription = "subscription";
        public const string Timestamp = "timestamp";
        public const string UserId = "user_id";
        /// <summary>
        /// Shared by two events: the deposit price in first_time_deposit and the day number from 1
        /// to 7 in retention_day.
        /// </summary>
        public const string Value = "value";
    }
}
