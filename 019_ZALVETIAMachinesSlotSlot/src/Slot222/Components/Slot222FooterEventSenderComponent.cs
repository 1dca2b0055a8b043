/*
 * Stops the footer from sending its Stop message when the spin result contains any of the given
 * flying icons; otherwise a Stop message goes through the event aggregator.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot222.Components
{
    using System.Collections.Generic;
    using ZALVETIA.Machines.Slot.Events.ReelsEvents;
    using ZALVETIA.Machines.Slot.SlotEventSenders;

    internal class Slot222FooterEventSenderComponent : FooterEventSenderComponent
    {
        private readonly IList<int> _flyingIcons;

        public Slot222FooterEventSenderComponent(IList<int> flyingIcons)
        {
            this._flyingIcons = flyingIcons;
        }

        protected override void SendStopMessage()
        {
            // FindIcons returns the matching positions, so a single match anywhere in the result
            // skips the Stop message.
            if (this.CurrentResponse.FindIcons(this._flyingIcons).Count > 0)
            {
                return;
            }

            this.MachineEnvironment.EventAggregator.SendMessage<Stop>();
        }
    }
}
