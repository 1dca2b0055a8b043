/*
 * Answer listing missions; DtoMapping puts the array into a MissionPreview.
 */
using Melretix.Missions.Models.Missions;

namespace Melretix.Missions.Dtos.Missions
{
    internal class MissionPreviewsDto
    {
        public MissionInfo[] missions;
    }
}
