/*
 * Builds Slot426 on top of the Slot383 builder with Slot426BuilderModule as its registration
 * module. It adds one draw-order component after the base components and reports the Slot426
 * feature type for fast spin.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Slot.Slot383.Module;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Slot.Slot426
{
    public class Slot426Builder : Slot383Builder<Slot426BuilderModule>
    {
        public Slot426Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // The base components are added first, so the draw-order component is added after all
            // of them.
            base.AddComponentsInternal();
            Bootstrapper.AddComponent<Slot426MultiEngineIconsDrawOrderComponent>();
        }

        protected override FeatureType GetFastSpinFeatureType()
        {
            return FeatureType.Slot426;
        }
    }
}
