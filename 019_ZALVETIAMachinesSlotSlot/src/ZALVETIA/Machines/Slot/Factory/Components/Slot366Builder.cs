/*
 * Assembles the component list for one slot machine's game state machine on top of a multi-engine
 * base builder. AddComponentsInternal lets the base builder register its defaults first. It then
 * reorders one pair, removes three shared components, and appends the machine's own reel, landing,
 * sound, indicator, bet and view-reel components. It ends by calling three virtual hooks in a
 * fixed order: jackpot components, buy-bonus components, then buy-bonus button listeners, and a
 * subclass can override any of them. Every step works on the shared Bootstrapper, so the order of
 * the calls is the order in which its component list changes.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Popups.StartSlot.DynamicClose.Component;
using ZALVETIA.Machines.Shared.Slot.BuyBonus.Button;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotControllerBaseInfra;
using ZALVETIA.Machines.Shared.Slot.SoundsComponents;
using ZALVETIA.Machines.Shared.Slot.TypedBet;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot361.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot366.Features.ViewReels;
using ZALVETIA.Machines.Slot.Slot.Slot366.Module;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// T must be Slot366MaasBuilderModule or a subtype with a parameterless constructor, so a
    /// subclass can supply a different module while keeping this component set.
    /// </summary>
    public class Slot366Builder<T> : MultiEngineGameStateMachineIocBuilder<T>
        where T : Slot366MaasBuilderModule, new()
    {
        public Slot366Builder(SlotBootstrapper bootstrapper) : base(bootstrapper) { }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();
            // This runs after the base call, so the components the base registered can be
            // reordered here, and the remove calls below act on them too.
            Bootstrapper.MoveBefore<ControllerBaseLauncherComponent, FooterComponent>();
            Bootstrapper.RemoveComponent<CommonWildActivatorComponent>()
                    .RemoveComponent<AnticipatorsActivatorComponent>()
                    .RemoveComponent<StartBonusComponent>();
                    
            Bootstrapper.AddComponent<OutOfCoinsComponent>()
                    .AddComponent<PaytablePopupComponent>()
                    .AddComponent<StartSlotComponent>()
                    .AddComponent<LandedIconComponent>()
                    .InsertAfter<CompositeLandingAnimatorComponent, LandedIconComponent>()
                    .AddComponent<DynamicStartSlotTooltipComponent>()
                    .AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                    .AddComponent<MultiEngineIconsDrawOrderComponent>()
                    .AddComponent<AfterStopDelayComponent>()
                    .AddComponent<CustomBackgroundComponent>()
                    .AddComponent<Slot361TotalWinAnimationComponent>()
                    .AddComponent<CustomFreeSpinsIndicatorComponent>()
                    .AddComponent<CustomReSpinsIndicatorComponent>()
                    .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                    .AddComponent<RandomSlotSoundsComponent>()
                    .AddComponent<ConditionalWelcomeSoundComponent>()
                    .AddComponent<MultiModeSwitcherInitComponent>()
                    .AddComponent<CashIconsComponent>()
                    .AddComponent<Slot311FakeReelsInitGameUpdateComponent>()
                    .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                    .AddComponent<LastPlayedBetStorageComponent>()
                    .AddComponent<TypedBetLogicComponent>()
                    .AddComponent<Slot366InitGameViewReelsSetterComponent>()
                ;
                
            // The three hooks run last and in this order, and ConfigureBuyBonusComponents receives
            // the same Bootstrapper that the other steps use.
            AddDefaultJackpotComponents();
            AddBuyBonusComponent();
            ConfigureBuyBonusComponents(Bootstrapper);
        }

        protected virtual void AddDefaultJackpotComponents()
        {
            // ConfigureMaasComponents closes the chain after the default, common social and named
            // social jackpot components are added, and the name ties the social jackpot to the
            // Slot366MegaJackpot info.
            Bootstrapper.AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents(jackpotInfoName: "Slot366MegaJackpot")
                .ConfigureMaasComponents()
            ;
        }

        protected virtual void AddBuyBonusComponent()
        {
            // This adds the buy-bonus component set tied to FeatureType.BuyBonuses. An override
            // that empties this method still leaves the button listeners registered, because
            // ConfigureBuyBonusComponents adds them in a separate call.
            Bootstrapper.AddBuyBonusComponents(FeatureType.BuyBonuses);
        }

        protected virtual void ConfigureBuyBonusComponents(SlotBootstrapper bootstrapper)
        {
            // Registers four listeners: two show the buy-bonus button when the end-of-re-spins or
            // end-of-free-spins popup closes, and two hide it when the start-of-re-spins or
            // start-of-free-spins popup opens. All four carry the same segment condition, so none
            // is available unless the feature checker reports BuyBonuses as enabled.
            bootstrapper
                .BuildComponentRegistration<ShowBuyBonusButtonListenerComponent<ZALVETIA.Machines.Shared.Popups.ReSpins.Events.EndReSpinsPopupEvents.Closed>>()
                .AvailableWithSegmentCondition((fc) => fc.IsEnabled(FeatureType.BuyBonuses))
                .BuildRegistration();

            bootstrapper
                .BuildComponentRegistration<ShowBuyBonusButtonListenerComponent<ZALVETIA.Machines.Shared.Popups.FreeSpins.Events.EndFreeSpinsPopupEvents.Closed>>()
                .AvailableWithSegmentCondition((fc) => fc.IsEnabled(FeatureType.BuyBonuses))
                .BuildRegistration();

            bootstrapper
                .BuildComponentRegistration<HideBuyBonusButtonListenerComponent<ZALVETIA.Machines.Shared.Popups.ReSpins.Events.StartReSpinsPopupEvents.Opened>>()
                .AvailableWithSegmentCondition((fc) => fc.IsEnabled(FeatureType.BuyBonuses))
                .BuildRegistration();

            bootstrapper
                .BuildComponentRegistration<HideBuyBonusButtonListenerComponent<ZALVETIA.Machines.Shared.Popups.FreeSpins.Events.StartFreeSpinsPopupEvents.Opened>>()
                .AvailableWithSegmentCondition((fc) => fc.IsEnabled(FeatureType.BuyBonuses))
                .BuildRegistration();
        }        
    }
}
