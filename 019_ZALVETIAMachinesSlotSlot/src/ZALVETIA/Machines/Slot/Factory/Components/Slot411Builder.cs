/*
 * Reuses the Slot377 builder with Slot411BuilderModule, adding only the Slot411 fast spin
 * components.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Slot.Slot411;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot411Builder : Slot377Builder<Slot411BuilderModule>
    {
        public Slot411Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();

            // Appended after the base call, so it follows every component the Slot377 builder
            // registers.
            Bootstrapper.AddDefaultFastSpinComponents(FeatureType.Slot411FastSpin);
        }
    }
}
