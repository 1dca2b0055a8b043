using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Model
{
    /// <summary>
    /// The award zone's steps in a re-spin, in their order.
    /// </summary>
    public class AwardZoneCheckpointsModel
    {
        public List<AwardZoneCheckpointModel> Checkpoints { get; set; } = new List<AwardZoneCheckpointModel>();
    }
}
