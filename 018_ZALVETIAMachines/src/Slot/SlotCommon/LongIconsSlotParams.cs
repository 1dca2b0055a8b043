using ReelsEngine;
using ZALVETIA.Machines.Core.Icons;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The parameters of a slot with long icons (one symbol spanning several cells of a reel): its reels are
    /// enumerated so that each long icon stays whole.
    /// </summary>
    public class LongIconsSlotParams : DefaultGraphicsSlotParams
    {
        /// <summary>The cells a machine's own long icon enumerator shifts its reels by.</summary>
        public int OffSet { get; set; }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new LongIconEnumerator(SlotColumns, SlotRows, LongIcons);
        }
    }
}
