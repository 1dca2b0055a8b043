/*
 * Reel copier that holds its two modes and configurator in the base class but whose copy step is
 * empty, so no reels move.
 */
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotSwitcher.SlotModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot280.ReelCopier.GiantReelFreeSpinsAndGiantReelReSpins
{
    internal class Slot280GiantReelFreeSpinsToGiantReelReSpinsReelCopier : Slot280AbstractReelCopier
    {
        public Slot280GiantReelFreeSpinsToGiantReelReSpinsReelCopier(Slot280GameMode fromMode, Slot280GameMode toMode, Slot280SlotConfigurator slotConfigurator) : base(fromMode, toMode, slotConfigurator)
        {
        }


        /// <summary>
        /// Ignores the slot index entirely; no engines are looked up or changed.
        /// </summary>
        public override void CopyReels(int slotIndex)
        {
        }
    }
}
