/*
 * Server answer wrapping the started campaign; DtoMapping.ToStartCampaignInfo unwraps it.
 */
using Melretix.Missions.Models.Campaigns;

namespace Melretix.Missions.Dtos.Campaigns
{
    internal class StartCampaignDto
    {
        public CampaignInfo campaign;
    }
}
