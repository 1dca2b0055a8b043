/*
 * Server answer wrapping a collected reward; DtoMapping.CollectRewardToRewardInfo unwraps it.
 */
using Melretix.Missions.Models.Rewards;

namespace Melretix.Missions.Dtos.Rewards
{
    internal class CollectRewardDto
    {
        public RewardInfo reward;
    }
}
