/*
 * Extends Slot385Builder for Slot437 with Slot437BuilderModule. It adds
 * MultiEngineIconsDrawOrderComponent after the base components and supplies "Slot437MegaJackpot"
 * as the social jackpot dependency constant.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot437;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot437Builder : Slot385Builder<Slot437BuilderModule>
    {
        public Slot437Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();
            
            // This component is registered after everything the base call adds.
            Bootstrapper.AddComponent<MultiEngineIconsDrawOrderComponent>();
        }

        protected override string SocialJackpotDependencyConstant()
        {
            return "Slot437MegaJackpot";
        }
    }
}
