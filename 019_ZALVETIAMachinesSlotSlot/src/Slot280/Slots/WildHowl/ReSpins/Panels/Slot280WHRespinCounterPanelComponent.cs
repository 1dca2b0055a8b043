/*
 * Reuses the Slot137 respin counter panel unchanged for this game's respin counter, adding no
 * behaviour of its own.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot280.Slots.WildHowl.ReSpins.Panels
{
    using Slot.Slot137.Respins;
    using ZALVETIA.Machines.Slot.Slot.Slot137.Respins;

    internal class Slot280WHRespinCounterPanelComponent : Slot137RespinCounterPanelComponent
    {
        /// <summary>
        /// Forwards both arguments unchanged to the base constructor.
        /// </summary>
        public Slot280WHRespinCounterPanelComponent(ISlot137RespinCounterNameConvention nameConvention, int updateDelay) : base (nameConvention, updateDelay)
        {
        }
    }
}
