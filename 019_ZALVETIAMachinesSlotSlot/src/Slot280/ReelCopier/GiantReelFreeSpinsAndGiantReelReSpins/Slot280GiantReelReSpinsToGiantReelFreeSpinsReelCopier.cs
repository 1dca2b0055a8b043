/*
 * Reel copier taking a FromMode, ToMode and configurator whose CopyReels has an empty body, so the
 * engines of both modes keep their current reels.
 */
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotSwitcher.SlotModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot280.ReelCopier.GiantReelFreeSpinsAndGiantReelReSpins
{
    internal class Slot280GiantReelReSpinsToGiantReelFreeSpinsReelCopier : Slot280AbstractReelCopier
    {
        public Slot280GiantReelReSpinsToGiantReelFreeSpinsReelCopier(Slot280GameMode fromMode, Slot280GameMode toMode, Slot280SlotConfigurator slotConfigurator) : base(fromMode, toMode, slotConfigurator)
        {
        }


        /// <summary>
        /// Returns immediately for every slot index, with no engine lookup.
        /// </summary>
        public override void CopyReels(int slotIndex)
        {
        }
    }
}
