/*
 * Reuses the Slot371 builder with Slot403BuilderModule, changing only which fast spin feature type
 * is registered.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Slot.Slot403;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot403Builder : Slot371Builder<Slot403BuilderModule>
    {
        public Slot403Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        /// <summary>
        /// No base call is made, so the base implementation of this hook is replaced rather than
        /// extended.
        /// </summary>
        protected override void AddFastSpinComponents()
        {
            Bootstrapper.AddDefaultFastSpinComponents(FeatureType.Slot403FastSpin);
        }
    }
}
