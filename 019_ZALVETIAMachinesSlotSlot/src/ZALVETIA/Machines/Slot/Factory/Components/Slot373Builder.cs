/*
 * Extends the Slot364Builder component setup with a free-spins counter and renames its social
 * jackpot components from the Slot364 to the Slot373 mega-jackpot name.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Slot.Slot373.FreeSpins.Counter;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot373Builder : Slot364Builder<Slot373BuilderModule>
    {
        public Slot373Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();

            // Follows the base call so the components it replaces already exist.
            Bootstrapper.AddComponent<Slot373FreeSpinsCounterComponent>().ReplaceSocialJackpotComponentsWithDifferentName("Slot364MegaJackpot", "Slot373MegaJackpot");
        }
    }
}
