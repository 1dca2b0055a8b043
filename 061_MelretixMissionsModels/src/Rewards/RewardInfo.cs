/*
 * Reward header with an id, status and type that points to at most one bundle.
 */
namespace Melretix.Missions.Models.Rewards
{
    public class RewardInfo
    {
        public string Id { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public RewardBundle Bundle { get; set; }
    }
}
