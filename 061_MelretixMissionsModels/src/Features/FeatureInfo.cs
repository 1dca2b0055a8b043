using Melretix.Missions.Models.Boosters;
using Melretix.Missions.Models.Campaigns;
using Melretix.Missions.Models.Missions;

namespace Melretix.Missions.Models.Features
{
    /// <summary>
    /// One feature with its missions, campaigns and boosters; any array may be null when absent.
    /// </summary>
    public class FeatureInfo
    {
        public string Id { get; set; }
        public MissionShortInfo[] Missions { get; set; }
        public CampaignInfo[] Campaigns { get; set; }
        public BoosterInfo[] Boosters { get; set; }
    }
}
