/*
 * Builds Slot425 by inheriting everything from Slot376Builder with Slot425MaasBuilderModule and
 * overriding two hooks. Buy-bonus setup is handed to the base's
 * ConfigureBuyBonusComponentsInternal with FeatureType.BonusBuy2133. The social jackpot is
 * registered under "Slot425MegaJackpot" on the bootstrapper passed in.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Slot.Slot425;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot425Builder : Slot376Builder<Slot425MaasBuilderModule>
    {
        public Slot425Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }

        protected override void ConfigureBuyBonusComponents(SlotBootstrapper bootstrapper)
        {
            ConfigureBuyBonusComponentsInternal(bootstrapper, FeatureType.BonusBuy2133);
        }

        protected override void ConfigureSocialJackpotComponents(SlotBootstrapper bootstrapper)
        {
            bootstrapper.AddSocialJackpotComponents("Slot425MegaJackpot");
        }
    }
}
