/*
 * Shows the respin background whenever a respins Start message arrives, by listening on the
 * environment event aggregator alongside the behaviour inherited from CustomBackgroundComponent.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Respins
{
    class Slot197CustomBackgroundComponent : CustomBackgroundComponent, IListener<Start>
    {
        public Slot197CustomBackgroundComponent() : base("background", "default", "fs", "respin")
        {
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            // The listener is removed before base teardown, mirroring Subscribe, which registers
            // only after the base has subscribed.
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        public void Handle(Start message)
        {
            ShowRespinBackground();
        }
    }
}
