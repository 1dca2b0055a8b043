/*
 * Event names handed to the Firebase client's LogEvent; custom events pass their own name instead.
 */
namespace CampaignMetrics.Constants
{
    public static class Events
    {
        public const string FacebookConnect = "facebook_connect";
        public const string FirstTimeDeposit = "first_time_deposit";
        public const string LevelUp = "level_up";
        public const string RetentionDay = "retention_day";
        public const string UnlockAchievement = "unlock_achievement";
    }
}
