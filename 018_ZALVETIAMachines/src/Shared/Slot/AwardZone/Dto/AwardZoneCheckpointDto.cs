using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Dto
{
    /// <summary>
    /// A step of the award zone's move as a re-spin's answer sends it: the zone, and the cells it collects there
    /// ("line,reel", as 417's answers send cells).
    /// </summary>
    public class AwardZoneCheckpointDto
    {
        public AwardZoneDto AwardZone { get; set; }

        public List<string> CollectLocations { get; set; }
    }
}
