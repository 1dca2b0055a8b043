/*
 * Mutable data holder for one milestone that groups its tasks, thresholds and single reward with
 * identifying strings. The arrays and the reward reference stay null until they are assigned, so
 * readers must check them.
 */
using System;
using Melretix.Missions.Models.Missions;
using Melretix.Missions.Models.Rewards;

namespace Melretix.Missions.Models.Milestones
{
    public class MilestoneInfo
    {
        public string Id { get; set; }
        public string AssetKey { get; set; }
        public string Alias { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string ConfigurationId { get; set; }
        public TaskInfo[] Tasks { get; set; }
        public ThresholdInfo[] Thresholds { get; set; }
        public RewardInfo Reward { get; set; }
    }
}
