/*
 * Reuses the Slot137 re-spin counter panel for this game, adding no behaviour of its own.
 */
using ZALVETIA.Machines.Slot.Slot.Slot137.Respins;

namespace ZALVETIA.Machines.Slot.Slot.Slot280.Slots.PearlsFromTheDeep.ReSpins.Panels
{
    /// <summary>
    /// Slot280PFTDRespinCounterPanelComponent.
    /// </summary>
    class Slot280PFTDRespinCounterPanelComponent : Slot137RespinCounterPanelComponent
    {
        /// <summary>
        /// The name convention and update delay are passed to the base component unchanged.
        /// </summary>
        public Slot280PFTDRespinCounterPanelComponent(ISlot137RespinCounterNameConvention nameConvention,
                                                      int updateDelay)
            : base(nameConvention, updateDelay)
        {
        }
    }
}
