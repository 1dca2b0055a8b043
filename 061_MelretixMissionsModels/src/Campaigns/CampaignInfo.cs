/*
 * A campaign as the missions server returns it: its ids, status and lifespan, plus short entries
 * for its missions.
 */
using Melretix.Missions.Models.Common;
using Melretix.Missions.Models.Missions;

namespace Melretix.Missions.Models.Campaigns
{
    public class CampaignInfo
    {
        public string Id { get; set; }
        public string ConfigurationId { get; set; }
        public string Status { get; set; }
        public Lifespan Lifespan { get; set; }
        public MissionShortInfo[] Missions { get; set; }
    }
}
