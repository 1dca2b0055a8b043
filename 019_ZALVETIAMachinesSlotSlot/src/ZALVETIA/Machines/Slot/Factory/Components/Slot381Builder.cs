/*
 * Keeps the Slot356Builder setup with Slot381BuilderModule and only renames its social jackpot
 * components to the Slot381 mega-jackpot name.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Slot.Slot381;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot381Builder : Slot356Builder<Slot381BuilderModule>
    {
        public Slot381Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();

            // Follows the base call so the renamed components already exist.
            Bootstrapper.ReplaceSocialJackpotComponentsWithDifferentName("Slot356MegaJackpot", "Slot381MegaJackpot");
        }
    }
}
