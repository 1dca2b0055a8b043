/*
 * Copies the win type carried by each bonus extra-win event onto the current spin response. It
 * registers with the event aggregator after the base Subscribe and deregisters before the base
 * Unsubscribe, mirroring the component that sets the win type to "NONE" on the bonus event.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Events;
using ZALVETIA.Machines.Slot.Events;
using Slots.Common;
using System;

namespace ZALVETIA.Machines.Slot.Components.Bonus
{
    public class BonusExtraWinComponent : SlotComponent, IListener<SlotEvents.BonusExtraWin>
    {
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly IEventAggregator _eventAggregator;
        public BonusExtraWinComponent(IResponseProvider<SpinResponse> spinResponseProvider, IEventAggregator eventAggregator)
        {
            _spinResponseProvider = spinResponseProvider;
            _eventAggregator = eventAggregator;
        }


        public override void Subscribe()
        {
            base.Subscribe();
            _eventAggregator.AddListener(this);
        }


        public override void Unsubscribe()
        {
            _eventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }


        public void Handle(SlotEvents.BonusExtraWin message)
        {
            // The message value is stored as it is, with no check for null or empty.
            _spinResponseProvider.Current.WinType = message.WinType;
        }
    }

}
