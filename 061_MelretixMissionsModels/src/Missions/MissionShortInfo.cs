/*
 * Reduced mission record with the identifying fields, status and lifespan, but no milestones,
 * choices or reward.
 */
using Melretix.Missions.Models.Common;

namespace Melretix.Missions.Models.Missions
{
    public class MissionShortInfo
    {
        public string Id { get; set; }
        public string AssetKey { get; set; }
        public string Feature { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// This field is named MissionConfigurationId, while MissionInfo uses ConfigurationId.
        /// </summary>
        public string MissionConfigurationId { get; set; }
        public string Status { get; set; }
        public Lifespan Lifespan { get; set; }
    }
}
