/*
 * Answers each BetChangeRequestEvent with a BetChangeResponseEvent that carries the requester's
 * name. The first request shows the change-bet popup and replies with its result. Later requests
 * get an immediate reply of true, with no popup.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Factory;
using Slots.Common;
using ZALVETIA.Machines.Slot.Slot.Slot213.Events;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Components
{
    internal class Slot213ChangeBetPopupComponent : ListenerSlotComponent,
        IListener<BetChangeRequestEvent>
    {
        private bool _isPopupShowed;

        public async void Handle(BetChangeRequestEvent betChangeRequestEvent)
        {
            if (_isPopupShowed)
            {
                MachineEnvironment.EventAggregator.SendMessage(new BetChangeResponseEvent(true, betChangeRequestEvent.Name));
                return;
            }
            using (var popup = PostConstructionFactory.Create(() => new Slot213ChangeBetPopup(MachineEnvironment)))
            {
                var eventStatus = await popup.ShowAsync();
                MachineEnvironment.EventAggregator.SendMessage(new BetChangeResponseEvent(eventStatus, betChangeRequestEvent.Name));
                // The flag is set only after the popup completes and the reply is sent, and it is
                // set whatever the player chose.
                _isPopupShowed = true;
            }
        }
    }
}
