/*
 * Reuses the Slot354Builder component setup unchanged; the constructor only hands over the
 * bootstrapper.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot375Builder : Slot354Builder
    {
        public Slot375Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        
        }

    }
}
