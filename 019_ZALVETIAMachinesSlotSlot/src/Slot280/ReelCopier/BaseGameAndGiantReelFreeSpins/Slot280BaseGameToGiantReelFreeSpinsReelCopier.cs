/*
 * Reel copier built with a FromMode, ToMode and configurator whose copy step is empty, so
 * switching through it changes no engine's reels.
 */
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotSwitcher.SlotModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot280.ReelCopier.BaseGameAndGiantReelFreeSpins
{
    internal class Slot280BaseGameToGiantReelFreeSpinsReelCopier : Slot280AbstractReelCopier
    {
        public Slot280BaseGameToGiantReelFreeSpinsReelCopier(Slot280GameMode fromMode, Slot280GameMode toMode, Slot280SlotConfigurator slotConfigurator) : base(fromMode, toMode, slotConfigurator)
        {
        }


        /// <summary>
        /// The slot index is ignored, and no engine is read or written for any value.
        /// </summary>
        public override void CopyReels(int slotIndex)
        {
        }
    }
}
