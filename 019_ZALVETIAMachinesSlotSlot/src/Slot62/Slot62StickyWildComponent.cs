using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot62
{
    /// <summary>
    /// Machine 62's wilds that stick through its re-spins: the re-spins' sticky wilds over the icons its builder names.
    /// </summary>
    internal class Slot62StickyWildComponent : ReSpinStickyWildComponent
    {
        public Slot62StickyWildComponent(List<int> stickyWildIndexes) : base(stickyWildIndexes)
        {
        }
    }
}
