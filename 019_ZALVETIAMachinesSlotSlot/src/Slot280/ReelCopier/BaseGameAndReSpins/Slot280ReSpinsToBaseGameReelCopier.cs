/*
 * Reel copier whose CopyReels body is empty, so the engines of FromMode and ToMode keep their
 * current reels.
 */
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotSwitcher.SlotModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot280.ReelCopier.BaseGameAndReSpins
{
    internal class Slot280ReSpinsToBaseGameReelCopier : Slot280AbstractReelCopier
    {
        public Slot280ReSpinsToBaseGameReelCopier(Slot280GameMode fromMode, Slot280GameMode toMode, Slot280SlotConfigurator slotConfigurator) : base(fromMode, toMode, slotConfigurator)
        {
        }


        /// <summary>
        /// Returns at once for every slot index, touching no engine of either mode.
        /// </summary>
        public override void CopyReels(int slotIndex)
        {
        }
    }
}
