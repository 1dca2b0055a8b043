/*
 * Overrides the feature-blast panel so that pressing change bet does not change the bet directly.
 * It wraps the base bet change in an action and publishes it in a Slot182Events.ChangeBet message,
 * so the bet changes only when a handler invokes that action.
 */
using System;
using ZALVETIA.Machines.Slot.FeatureBlast;
using Slots.Common;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot182
{
    internal class Slot182FeatureBlastPanelComponent : FeatureBlastPanelComponent
    {
        protected override void ChangeBet()
        {
            Action action = () =>
            {
                base.ChangeBet();
            };
            SendChangeBetEvent(action);
        }

        private void SendChangeBetEvent(Action action)
        {
            var message = new Slot182Events.ChangeBet
            {
                ChangeBetAction = action,
            };
            MachineEnvironment.EventAggregator.SendMessage(message);
        }
    }
}
