/*
 * Reel copier for a FromMode and ToMode pair that copies nothing, because its CopyReels override
 * has no statements.
 */
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotSwitcher.SlotModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot280.ReelCopier.FreeSpinsAndReSpins
{
    internal class Slot280ReSpinsToFreeSpinsReelCopier : Slot280AbstractReelCopier
    {
        public Slot280ReSpinsToFreeSpinsReelCopier(Slot280GameMode fromMode, Slot280GameMode toMode, Slot280SlotConfigurator slotConfigurator) : base(fromMode, toMode, slotConfigurator)
        {
        }


        /// <summary>
        /// The slot index is neither checked nor used, and no engine is fetched.
        /// </summary>
        public override void CopyReels(int slotIndex)
        {
        }
    }
}
