/*
 * Jackpot tooltip that reuses the Slot137 tooltip, skips its denomination setup, and holds or
 * releases its enable action on Slot167 lock and unlock events.
 */
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Slot.Slot.Slot137.Jackpot;
using Evtero.Scene.V3;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot167.Jackpot
{
    internal class Slot167JackpotTooltipComponent : Slot137JackpotTooltipComponent,
         IListener<Slot167Events.SlotLock>,
        IListener<Slot167Events.SlotUnlock>
    {
        public Slot167JackpotTooltipComponent(ITouchAreaProvider touchAreaProvider)
            : base(touchAreaProvider, null)
        {
        }
        /// <summary>
        /// Left empty so no denomination is set on the tooltip.
        /// </summary>
        protected override void SetTooltipDenomination(AbstractNode tooltip)
        {
        }
        public void Handle(Slot167Events.SlotLock message)
        {
            // Matched by the Release in the SlotUnlock handler.
            _enableAction.Hold();
        }
        public void Handle(Slot167Events.SlotUnlock message)
        {
            _enableAction.Release();
        }
    }
}
