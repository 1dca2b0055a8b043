using Melretix.Missions.Models.Rewards;

namespace Melretix.Missions.Models.Milestones
{
    /// <summary>
    /// A progress value of a milestone and the reward reached at it.
    /// </summary>
    public class ThresholdInfo
    {
        public string Id { get; set; }
        public double Value { get; set; }
        public string Status { get; set; }
        public RewardInfo Reward { get; set; }
    }
}
