/*
 * Reel copier for the given FromMode and ToMode pair whose CopyReels has an empty body, leaving
 * both modes' engines untouched.
 */
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotSwitcher.SlotModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot280.ReelCopier.BaseGameAndGiantReelFreeSpins
{
    internal class Slot280GiantReelFreeSpinsToBaseGameReelCopier : Slot280AbstractReelCopier
    {
        public Slot280GiantReelFreeSpinsToBaseGameReelCopier(Slot280GameMode fromMode, Slot280GameMode toMode, Slot280SlotConfigurator slotConfigurator) : base(fromMode, toMode, slotConfigurator)
        {
        }


        /// <summary>
        /// Any slot index, including a negative one, returns at once with no copy.
        /// </summary>
        public override void CopyReels(int slotIndex)
        {
        }
    }
}
