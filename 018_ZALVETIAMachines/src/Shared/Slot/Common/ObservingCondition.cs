using System;
using Slots.Common;

namespace ZALVETIA.Machines.Shared.Slot.Common
{
    /// <summary>
    /// A condition that watches the machine's events: it listens on the event aggregator from its creation, and its
    /// subclass tells through Changed when what it heard changed the answer.
    /// </summary>
    public abstract class ObservingCondition : IObservableCondition
    {
        protected ObservingCondition(IEventAggregator eventAggregator)
        {
            eventAggregator.AddListener(this);
        }

        public abstract event Action<bool> Changed;

        public abstract bool IsSatisfied();
    }
}
