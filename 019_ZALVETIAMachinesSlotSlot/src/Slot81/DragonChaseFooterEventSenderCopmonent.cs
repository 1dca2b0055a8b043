/*
 * Decides whether the footer gets a Decelerate message. The spin result saved from the load
 * context is checked for wilds, and the message is sent only when no dragon free-spins mode is set
 * and no free dragon start is flagged. Load must run first to capture the response wrapper.
 */
using Slots.Common;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot81
{
    class DragonChaseFooterEventSenderCopmonent : FooterEventSenderComponent
    {
        private ResponseWrapper _responseWrapper;
        public override void Load(LoadContext context)
        {
            base.Load(context);
            _responseWrapper = context.ResponseWrapper;
        }

        protected override void SendDeceletateMessage()
        {
            DragonChaseUtils dragonUtils = DragonChaseUtils.Create();

            dragonUtils.CheckForWilds(_responseWrapper.SpinResult);
            if (dragonUtils.DragonMode == DragonsFreeSpinsMode.None && !dragonUtils.IsStartFreeDragon)
            {
                MachineEnvironment.EventAggregator.SendMessageAsync<Decelerate>();
            }
        }
    }
}
