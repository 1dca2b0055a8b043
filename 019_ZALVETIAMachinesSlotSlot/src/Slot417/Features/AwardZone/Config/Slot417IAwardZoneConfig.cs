/*
 * Award-zone configuration: a settable board size and a settable list of allowed sizes.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone.Config
{
    public interface Slot417IAwardZoneConfig
    {
        int BoardSize { get; set; }
        List<int> AllowedSizes { get; set; }
    }
}
