/*
 * Carries the level number sent as the level parameter.
 */
namespace CampaignMetrics.Models
{
    public class LevelUp
    {
        public int Level { get; set; }
    }
}
