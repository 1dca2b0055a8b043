/*
 * Assembles the Slot376 component list on the multi-engine state-machine builder, for a module
 * type that must derive from Slot376MaasBuilderModule and have a parameterless constructor.
 * AddComponentsInternal runs the base setup, then removes, reorders and adds components, and
 * finally calls two virtual hooks for the named jackpot and buy-bonus wiring. The buy-bonus hook
 * delegates to a protected helper that takes the feature type, so an override can reuse the same
 * wiring for a different feature.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Events;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.BuyBonus.Button;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot376.Features.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet;
using ZALVETIA.Machines.Slot.Slot.Slot376.Module;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public partial class Slot376Builder<T> : MultiEngineGameStateMachineIocBuilder<T> where T : Slot376MaasBuilderModule, new()
    {
        public Slot376Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // Must come first: the removals and reorderings below act on components the base setup
            // has already registered.
            base.AddComponentsInternal();

            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<StartBonusComponent>();

            // Reorders two existing registrations without adding anything; by its name, the
            // launcher component goes ahead of the footer component.
            Bootstrapper
                .MoveBefore<ZALVETIA.Machines.Shared.Slot.SlotControllerBaseInfra.ControllerBaseLauncherComponent, FooterComponent>();

            // Positions LandedIconComponent relative to ScaleComponent instead of appending it at
            // the end of the list.
            Bootstrapper
                .InsertAfter<LandedIconComponent, ScaleComponent>();

            Bootstrapper
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<StartSlotComponent>()
                .AddComponent<CompositeLandingAnimatorComponent>()
                .AddComponent<MultiModeSwitcherInitComponent>()
                .AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                .AddComponent<MultiEngineIconsDrawOrderComponent>()
                .AddComponent<AfterStopDelayComponent>()
                .AddComponent<CustomBackgroundComponent>()
                .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                .AddComponent<Slot311FakeReelsInitGameUpdateComponent>()
                .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .AddComponent<Slot376ProgressComponent>()
                .AddComponent<InfoTooltipComponent>()
                .AddComponent<Slot376CashIconComponent>()
                .ConfigureMaasComponents();

            // The default and common social jackpot parts are registered before the hook below
            // adds the machine-specific named jackpot.
            Bootstrapper
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents();

            ConfigureSocialJackpotComponents(Bootstrapper);
            ConfigureBuyBonusComponents(Bootstrapper);
        }

        /// <summary>
        /// Override point for the named social jackpot; the default registers Slot376MegaJackpot,
        /// and a derived builder can pass another name.
        /// </summary>
        protected virtual void ConfigureSocialJackpotComponents(SlotBootstrapper bootstrapper)
        {
            bootstrapper.AddSocialJackpotComponents("Slot376MegaJackpot");
        }

        /// <summary>
        /// Override point that picks which feature gates the buy-bonus components; the default uses
        /// FeatureType.Slot376BuyBonus.
        /// </summary>
        protected virtual void ConfigureBuyBonusComponents(SlotBootstrapper bootstrapper)
        {
            ConfigureBuyBonusComponentsInternal(bootstrapper, FeatureType.Slot376BuyBonus);
        }

        /// <summary>
        /// Adds the buy-bonus components for the given feature, then two listeners: one shows the
        /// buy-bonus button when the end-free-spins popup closes, the other hides it when the
        /// start-free-spins popup opens.
        /// </summary>
        protected void ConfigureBuyBonusComponentsInternal(SlotBootstrapper bootstrapper, FeatureType featureType)
        {
            bootstrapper.AddBuyBonusComponents(featureType);

            bootstrapper
                .BuildComponentRegistration<ShowBuyBonusButtonListenerComponent<EndFreeSpinsPopupEvents.Closed>>()
                .AvailableWithSegmentCondition(fc => fc.IsEnabled(featureType))
                .BuildRegistration();

            bootstrapper
                .BuildComponentRegistration<HideBuyBonusButtonListenerComponent<StartFreeSpinsPopupEvents.Opened>>()
                .AvailableWithSegmentCondition(fc => fc.IsEnabled(featureType))
                .BuildRegistration();
        }
    }
}
