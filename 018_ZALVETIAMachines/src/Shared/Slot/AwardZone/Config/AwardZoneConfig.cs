/*
 * Settable award zone settings, with an empty list of allowed sizes by default.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone.Config
{
    public class AwardZoneConfig : IAwardZoneConfig
    {
        public int BoardSize { get; set; }

        public IList<int> AllowedSizes { get; set; } = new List<int>();
    }
}
