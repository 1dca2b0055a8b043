using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.MegaWays.Api.Model
{
    /// <summary>
    /// The icons that stand on each reel (by the reel's position) this spin, as the machine's engines and flights read them.
    /// </summary>
    public class WaysCountInfoModel
    {
        public IDictionary<int, int> IconsCountByReelPosition { get; set; } = new Dictionary<int, int>();
    }
}
