/*
 * Reuses the Slot370 builder with Slot404BuilderModule and appends fast spin components for the
 * Slot404 feature type.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Slot.Slot404;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot404Builder : Slot370Builder<Slot404BuilderModule>
    {
        public Slot404Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();

            // Added after the base call, so fast spin comes after every component the Slot370
            // builder registers.
            Bootstrapper.AddDefaultFastSpinComponents(FeatureType.Slot404FastSpin);
        }
    }
}
