/*
 * Server answer wrapping the activated booster; DtoMapping.ToBoosterInfo unwraps it.
 */
using Melretix.Missions.Models.Boosters;

namespace Melretix.Missions.Dtos.Boosters
{
    internal class ActivateBoosterResponseDto
    {
        public BoosterInfo booster;
    }
}
