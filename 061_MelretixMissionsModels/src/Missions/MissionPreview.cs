/*
 * Wraps an array of full MissionInfo records, and the array is null until assigned.
 */
using Melretix.Missions.Models.Common;

namespace Melretix.Missions.Models.Missions
{
    public class MissionPreview
    {
        public MissionInfo[] Missions { get; set; }
    }
}
