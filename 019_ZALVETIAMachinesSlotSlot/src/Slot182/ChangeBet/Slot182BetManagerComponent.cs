/*
 * Routes every bet increase and decrease press through a ChangeBet event instead of changing the
 * bet at once. Each handler wraps the base class's handling in an action and publishes it, so the
 * bet changes only when a receiver of the event invokes ChangeBetAction.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.FooterEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.ChangeBet
{
    public class Slot182BetManagerComponent : BetManagerComponent
    {
        public override void Handle(BetDecreasePressed message)
        {
            // The lambda captures message, so the base handler sees the original press whenever it
            // finally runs.
            var action = new System.Action(() => { base.Handle(message); });
            SendChangeBetEvent(action);
        }

        public override void Handle(BetIncreasePressed message)
        {
            var action = new System.Action(() => { base.Handle(message); });
            SendChangeBetEvent(action);
        }

        public override void Handle(BetIncreaseMaxPressed message)
        {
            var action = new System.Action(() => { base.Handle(message); });
            SendChangeBetEvent(action);
        }

        public override void Handle(BetDecreaseMaxPressed message)
        {
            var action = new System.Action(() => { base.Handle(message); });
            SendChangeBetEvent(action);
        }

        private void SendChangeBetEvent(System.Action action)
        {
            var eventObject = new Slot182Events.ChangeBet
            {
                ChangeBetAction = action
            };
            MachineEnvironment.EventAggregator.SendMessage(eventObject);
        }
    }
}
