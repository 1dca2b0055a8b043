/*
 * Server answer wrapping one mission; DtoMapping.ConvertToMissionInfo unwraps it.
 */
using Melretix.Missions.Models.Missions;

namespace Melretix.Missions.Dtos.Missions
{
    internal class MissionInfoWrapperDto
    {
        public MissionInfo mission;
    }
}
