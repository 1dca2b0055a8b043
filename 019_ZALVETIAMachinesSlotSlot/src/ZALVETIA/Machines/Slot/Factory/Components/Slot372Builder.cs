/*
 * Reuses the Slot343 builder's component set with its own module type, then renames the social
 * jackpot components from the Slot343 super jackpot to the Slot372 one.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.BootstrapperModules;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot372Builder : Slot343Builder<Slot372BuilderModule>
    {
        public Slot372Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();
            Bootstrapper.ReplaceSocialJackpotComponentsWithDifferentName("Slot343SuperJackpot", "Slot372SuperJackpot");
        }
    }
}
