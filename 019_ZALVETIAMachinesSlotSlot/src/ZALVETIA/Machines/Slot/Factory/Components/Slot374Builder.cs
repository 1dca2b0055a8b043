/*
 * Extends the Slot364Builder component setup, reusing the Slot373 free-spins counter, and renames
 * the social jackpot components to the Slot374 mega-jackpot name.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Slot.Slot373.FreeSpins.Counter;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot374Builder : Slot364Builder<Slot374BuilderModule>
    {
        public Slot374Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();
            Bootstrapper.AddComponent<Slot373FreeSpinsCounterComponent>();
            // Placed after the base call so the components registered under the old name exist to
            // be replaced.
            Bootstrapper.ReplaceSocialJackpotComponentsWithDifferentName("Slot364MegaJackpot", "Slot374MegaJackpot");
        }
    }
}
