/*
 * Achievement id and name sent with unlock_achievement.
 */
namespace CampaignMetrics.Models
{
    public class UnlockAchievement
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
