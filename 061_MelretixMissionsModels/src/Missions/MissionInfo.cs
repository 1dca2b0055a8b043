/*
 * Full mission record at the top of a tree that runs from mission to milestones, then tasks, then
 * goals. Rewards are attached both to the mission and to each milestone, and every array or
 * reference stays null until assigned.
 */
using Melretix.Missions.Models.Common;
using Melretix.Missions.Models.Milestones;
using Melretix.Missions.Models.Rewards;

namespace Melretix.Missions.Models.Missions
{
    public class MissionInfo
    {
        public string Id { get; set; }

        public string AssetKey { get; set; }
        public string Feature { get; set; }
        public string Name { get; set; }
        public string ConfigurationId { get; set; }
        public string Status { get; set; }
        public string FlowType { get; set; }
        public Choice[] Choices { get; set; }

        public Lifespan Lifespan { get; set; }

        public RewardInfo Reward { get; set; }

        public MilestoneInfo[] Milestones { get; set; }
    }
}
