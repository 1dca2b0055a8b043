/*
 * Adapts Slot366Builder for Slot441 with Slot441BuilderModule by overriding three hooks. The
 * jackpot hook adds the default, common social and "Slot441MegaJackpot" social jackpot components
 * and then calls ConfigureMaasComponents. The two buy-bonus hooks register the buy-bonus
 * components and four listeners that show or hide the buy-bonus button around the re-spins and
 * free-spins popups. Every buy-bonus registration in this builder is tied to
 * FeatureType.BonusBuy2178.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Slot.Slot441;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot441Builder : Slot366Builder<Slot441BuilderModule>
    {
        public Slot441Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }
        
        protected override void AddDefaultJackpotComponents()
        {
            // These calls go to the Bootstrapper's own AddDefaultJackpotComponents, not back into
            // this parameterless override, so there is no recursion. ConfigureMaasComponents is
            // called here, after the jackpot components.
            Bootstrapper
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents("Slot441MegaJackpot")
                .ConfigureMaasComponents();
        }

        protected override void AddBuyBonusComponent()
        {
            // This uses the same feature type as the four listener conditions below. Changing one
            // without the others would gate the buy-bonus components and the button listeners on
            // different features.
            Bootstrapper.AddBuyBonusComponents(FeatureType.BonusBuy2178);
        }

        protected override void ConfigureBuyBonusComponents(SlotBootstrapper bootstrapper)
        {
            // The show listeners are parameterised with the Closed events of the end re-spins and
            // end free-spins popups. Each registration is made available only when the segment
            // condition reports BonusBuy2178 as enabled.
            bootstrapper
                .BuildComponentRegistration<
                    Shared.Slot.BuyBonus.Button.ShowBuyBonusButtonListenerComponent<Shared.Popups.ReSpins.Events.EndReSpinsPopupEvents.Closed>>()
                .AvailableWithSegmentCondition(fc =>
                    fc.IsEnabled(FeatureType.BonusBuy2178))
                .BuildRegistration();

            bootstrapper
                .BuildComponentRegistration<
                    Shared.Slot.BuyBonus.Button.ShowBuyBonusButtonListenerComponent<Shared.Popups.FreeSpins.Events.EndFreeSpinsPopupEvents.Closed>>()
                .AvailableWithSegmentCondition(fc =>
                    fc.IsEnabled(FeatureType.BonusBuy2178))
                .BuildRegistration();
            
            // The hide listeners are parameterised with the Opened events of the start re-spins
            // and start free-spins popups, and they use the same BonusBuy2178 condition.
            bootstrapper
                .BuildComponentRegistration<
                    Shared.Slot.BuyBonus.Button.HideBuyBonusButtonListenerComponent<Shared.Popups.ReSpins.Events.StartReSpinsPopupEvents.Opened>>()
                .AvailableWithSegmentCondition(fc =>
                    fc.IsEnabled(FeatureType.BonusBuy2178))
                .BuildRegistration();
            
            bootstrapper
                .BuildComponentRegistration<
                    Shared.Slot.BuyBonus.Button.HideBuyBonusButtonListenerComponent<Shared.Popups.FreeSpins.Events.StartFreeSpinsPopupEvents.Opened>>()
                .AvailableWithSegmentCondition(fc =>
                    fc.IsEnabled(FeatureType.BonusBuy2178))
                .BuildRegistration();
        }   
    }
}
