using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Model
{
    /// <summary>
    /// A step of the award zone's move in a re-spin: where the zone stands at it, and the cells it collects there
    /// (X the line, Y the reel).
    /// </summary>
    public class AwardZoneCheckpointModel
    {
        public AwardZoneModel AwardZone { get; set; }

        public List<Point> CollectLocations { get; set; } = new List<Point>();
    }
}
