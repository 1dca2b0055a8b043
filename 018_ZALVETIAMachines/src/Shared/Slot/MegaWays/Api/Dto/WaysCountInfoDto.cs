using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.MegaWays.Api.Dto
{
    /// <summary>
    /// The ways a MAAS answer deals: how many icons stand on each reel (by the reel's position) this spin.
    /// </summary>
    public class WaysCountInfoDto
    {
        public Dictionary<int, int> IconsCountByReelPosition { get; set; }
    }
}
