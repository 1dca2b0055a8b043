/*
 * Resets the win type on the current spin response to "NONE" whenever a bonus event arrives.
 * Subscribe adds this listener to the event aggregator after the base setup, and Unsubscribe
 * removes it before the base teardown, so the handler is registered only between those two calls.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Events;
using ZALVETIA.Machines.Slot.Events;
using Slots.Common;
using System;

namespace ZALVETIA.Machines.Slot.Components.Bonus
{
    public class BonusClearExtraWinComponent : SlotComponent, IListener<SlotEvents.OnBonus>
    {
        
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private readonly IEventAggregator _eventAggregator;
        public BonusClearExtraWinComponent(IResponseProvider<SpinResponse> spinResponseProvider, IEventAggregator eventAggregator)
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


        public void Handle(SlotEvents.OnBonus message)
        {
            // Overwrites any earlier win type, and a null Current here would throw.
            _spinResponseProvider.Current.WinType = "NONE";
        }
    }
}
