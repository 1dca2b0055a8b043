using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Dto
{
    /// <summary>
    /// The award zone's steps in a re-spin's answer, in their order.
    /// </summary>
    public class AwardZoneCheckpointsDto
    {
        public List<AwardZoneCheckpointDto> Checkpoints { get; set; }
    }
}
