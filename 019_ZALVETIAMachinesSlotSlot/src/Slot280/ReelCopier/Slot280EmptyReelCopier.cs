/*
 * Reel copier that can be built for any mode pair and copies nothing when asked to copy reels.
 */
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotSwitcher.SlotModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot280.ReelCopier
{
    internal class Slot280EmptyReelCopier : Slot280AbstractReelCopier
    {
        public Slot280EmptyReelCopier(Slot280GameMode fromMode, Slot280GameMode toMode, Slot280SlotConfigurator slotConfigurator)
            : base(fromMode, toMode, slotConfigurator)
        {
        }


        /// <summary>
        /// Accepts any slot index, negative or too large, and returns at once without touching any
        /// engine.
        /// </summary>
        public override void CopyReels(int slotIndex)
        {
        }
    }
}
