/*
 * Wires the Slot421 game into an Autofac container. Load runs the base state-machine
 * registrations, adds shared and game-specific modules, then calls private helpers that each
 * register one feature area. Most services live once per lifetime scope and a few once per
 * container. Most configuration sections are taken from the scope's Slot421MainConfig rather than
 * built separately, so every feature in one scope reads the same loaded config object.
 */
using System.Collections.Generic;
using System.Linq;
using Autofac;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Maas.Modules;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot.DynamicClose.Data;
using ZALVETIA.Machines.Shared.Popups.StartSlot.DynamicClose.Module;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Actions.Icons;
using ZALVETIA.Machines.Shared.Slot.AsyncCommunication.Components;
using ZALVETIA.Machines.Shared.Slot.AverageBet;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Shared.Slot.Precog;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot273.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot408.Background;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot421.Components;
using ZALVETIA.Machines.Slot.Slot.Slot421.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot421.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot421.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot421.Nudging;
using ZALVETIA.Machines.Slot.Slot.Slot421.Precog;
using ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot421.SuperFreeSpinsMeter;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Popup;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.UI;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Module
{
    /// <summary>
    /// Extends the dynamic game state machine builder module, so its base registrations are made
    /// before any registration below.
    /// </summary>
    public class Slot421MaasBuilderModule : DynamicGameStateMachineBuilderModule
    {
        #region Methods

        /// <summary>
        /// Registrations here are only recorded; lambdas run at resolve time. Where two
        /// registrations claim the same service, Autofac uses the last one as the default.
        /// </summary>
        protected override void Load(ContainerBuilder builder) 
        {
            base.Load(builder);
            // TypedParameter matches the constructor parameter of type string, so each scope's
            // tooltip component is created with "btn_info".
            builder.RegisterType<InfoTooltipComponent>().InstancePerLifetimeScope().WithParameter(TypedParameter.From("btn_info"));
            builder.RegisterModule(new DynamicCloseStartSlotPopupModule(StartSlotClosingStructureType.InfinityTransitions));
            builder.RegisterModule<MaasCommonSlotBuilderModule>();
            builder.RegisterModule<Slot421MaasModule>();
            builder.RegisterModule<PaytableModule>();
            // No lifetime is set, so every resolve of PaytablePopupController creates a new
            // instance. ExternallyOwned keeps the container from disposing it, so whoever resolves
            // it owns its cleanup.
            builder.RegisterType<DynamicPaytablePopupWithCloseSoundController<DynamicPaytablePopupWithArrowSounds>>().As<PaytablePopupController>().ExternallyOwned();
            // Exposed only as IConditionRegistrar, so the registrar cannot be resolved by its
            // concrete type.
            builder.RegisterType<Slot421ConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();
            builder.RegisterModule<Slot421StateMachineModule>();
            builder.RegisterModule<Slot421FakeReelsModule>();
            builder.RegisterModule<Slot421SpinModule>();
            builder.RegisterModule<Slot421FreeSpinsModule>();
            builder.RegisterModule<Slot421FakeReelAnimationModule>();
            builder.RegisterModule<Slot421JackpotModule>();
            // Configuration comes first in this sequence, but config lambdas run only when
            // resolved, so later helpers can depend on Slot421MainConfig regardless of call order.
            RegisterConfiguration(builder);
            RegisterProviders(builder);
            RegisterReelEngine(builder);
            RegisterIconOrdering(builder);
            RegisterFooter(builder);
            RegisterLandingAnimators(builder);
            builder.RegisterType<RunnerComponentsLauncherComponent>().InstancePerLifetimeScope();
            builder.RegisterType<UpdateComponent>().InstancePerLifetimeScope();
            // Maps base component types to Slot421 subclasses: requests for SlotCenteringComponent
            // or DefaultIconModelComponent receive the layout and right-icon variants.
            builder.RegisterType<SlotCenteringComponentLayout>().As<SlotCenteringComponent>().InstancePerLifetimeScope();
            builder.RegisterType<RightIconModelComponent>().As<DefaultIconModelComponent>().InstancePerLifetimeScope();
            builder.RegisterType<UpdateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<LevelExperienceComponent>().InstancePerLifetimeScope();
            // Built by lambda because the constructor takes three literal name strings beside the
            // scene provider. The controller type comes from another slot's namespace.
            builder.Register(c => new Slot408BackgroundController(c.Resolve<ISlotSceneProvider>(), "bg_sides", "bg_0", "bg_1")).InstancePerLifetimeScope();
            builder.RegisterType<SlotErrorHandler>().InstancePerLifetimeScope();
            builder.RegisterType<Slot273IconsSwitcher>().InstancePerLifetimeScope();
            // Resolving SpinGameLogicComponentListener yields the Slot421 listener for this scope.
            builder.RegisterType<Slot421SpinGameLogicComponentListener>().As<SpinGameLogicComponentListener>().InstancePerLifetimeScope();
            // SingleInstance creates one state provider for the whole container. Every per-scope
            // reel engine component built in RegisterReelEngine receives this same object, so reel
            // state is shared across lifetime scopes.
            builder.RegisterType<Slot421ReelEngineStateProvider>().SingleInstance();
            RegisterBonusWheel(builder);
            RegisterPrecog(builder);
            RegisterPrizeBar(builder);
            RegisterScatterIconsFlow(builder);
            builder.RegisterType<Slot421NudgingController>().InstancePerLifetimeScope();
            RegisterSuperFreeSpinMeter(builder);
            RegisterSounds(builder);
        }

        /// <summary>
        /// The meter's config section comes from Slot421MainConfig in RegisterConfiguration. The
        /// provider, controller and component each live once per scope.
        /// </summary>
        private void RegisterSuperFreeSpinMeter(ContainerBuilder builder)
        {
            builder.RegisterType<Slot421MilestoneProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421SuperFreeSpinsMeterController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421SuperFreeSpinsMeterComponent>().InstancePerLifetimeScope();
        }

        /// <summary>
        /// The processor, UI, facade, prize collector, data and sound parts live once per scope.
        /// The three popup controllers are created fresh on each resolve and are not disposed by
        /// the container.
        /// </summary>
        private void RegisterBonusWheel(ContainerBuilder builder)
        {
            builder.RegisterType<Slot421WheelBonusProcessor>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421WheelBasePopupController<Slot421WheelBasePopup, string>>().ExternallyOwned();
            builder.RegisterType<Slot421WheelStartPopupController>().ExternallyOwned();
            builder.RegisterType<Slot421WheelEndPopupController>().ExternallyOwned();

            builder.RegisterType<Slot421WheelScreenUiController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421WheelScreenUiControl>().InstancePerLifetimeScope();
            
            builder.RegisterType<Slot421WheelControllerFacade>().InstancePerLifetimeScope();
            // Exposes the main config's WheelConfig section as its own service, so every wheel
            // class in one scope sees the same section object.
            builder.Register(c => c.Resolve<Slot421MainConfig>().WheelConfig).AsSelf().InstancePerLifetimeScope();

            builder.RegisterType<Slot421WheelPrizeCollector>().InstancePerLifetimeScope();
        
            // No lifetime call means Autofac's default of instance per dependency, so each
            // consumer of ISlot421WheelDataProvider gets its own provider object.
            builder.RegisterType<Slot421WheelDataProvider>().As<ISlot421WheelDataProvider>();
            builder.RegisterType<Slot421WheelShowComponent>().InstancePerLifetimeScope();
            
            builder.RegisterType<WheelInitialResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421WheelSoundController>().InstancePerLifetimeScope();
        }

        private void RegisterPrecog(ContainerBuilder builder)
        {
            builder.RegisterType<Slot421PrecogController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421PrecogAnimationProvider>().As<IPrecogAnimationProvider>().InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot421MainConfig>().PrecogConfig).AsSelf().As<IPrecogConfig>().InstancePerLifetimeScope();
        }

        /// <summary>
        /// FooterComponent resolves to the generic footer closed over Slot421Footer, and
        /// FooterEventSenderComponent resolves to the Slot421 sender.
        /// </summary>
        private void RegisterFooter(ContainerBuilder builder) {
            builder.RegisterType<TotalWinAnimationComponentNew>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421FooterWithGameStateMachineWithText<Slot421Footer>>().As<FooterComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421FooterEventSenderComponent>().As<FooterEventSenderComponent>().InstancePerLifetimeScope();
        }

        private void RegisterIconOrdering(ContainerBuilder builder) {
            builder.RegisterType<Slot421IconsDrawOrderComponent>().As<DefaultIconsDrawOrderComponent>().InstancePerLifetimeScope();
        }
        
        private void RegisterLandingAnimators(ContainerBuilder builder) {
            // The icon list is the set union of regular and wild icon ids, so duplicates appear
            // once in first-seen order. For example, regular {1,2,3} and wild {3,10} give
            // [1,2,3,10]. The component also receives "anim" and the two names "award" and
            // "nudge".
            builder.Register(c => new LandedIconComponent(
                c.Resolve<Slot421IconsConfig>().RegularIcons
                    .Union(new List<int>())
                    .Union(c.Resolve<Slot421IconsConfig>().WildIcons).ToList(),
                "anim",
                new[] { "award", "nudge" })).InstancePerLifetimeScope();
        }

        private void RegisterConfiguration(ContainerBuilder builder)
        {
            // Loads the custom config for the current slot id through the config manager, once per
            // scope. Every section registration below reads from this instance, so an exception
            // while loading surfaces when any section is first resolved in that scope.
            builder.Register(c =>
                    c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot421MainConfig>(c.Resolve<ICurrentSlotIdStorage>().CurrentSlotId))
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot421ParamsConfig>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421SlotParams>().AsSelf().As<IGraphicsSlotParams>().InstancePerLifetimeScope();
            // Each lambda registers a property of the main config under the property's declared
            // type. Sections are never loaded separately and always match the scope's main config.
            builder.Register(c => c.Resolve<Slot421MainConfig>().Icons).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot421MainConfig>().ParamsConfig).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot421MainConfig>().CartsConfig).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot421MainConfig>().NudgeConfig).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot421MainConfig>().FireBallConfig).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot421MainConfig>().SuperFreeSpinMeterConfig).InstancePerLifetimeScope();
        }

        private void RegisterReelEngine(ContainerBuilder builder) {
            // The lambda resolves IReelEngine once for the whole container and exposes it only as
            // IUpdatable, so consumers of IUpdatable get that same reel engine object.
            builder.Register(c => c.Resolve<ZALVETIA.Machines.Core.IReelEngine>()).As<IUpdatable>().SingleInstance();
            // Receives the wild icon ids from the main config and the container-wide state
            // provider. It is registered only as ReelEngineComponentBase, once per scope.
            builder.Register(c => new Slot421ReelEngineComponent<Slot421ReelEngine>(
                c.Resolve<Slot421MainConfig>().Icons.WildIcons,
                c.Resolve<Slot421ReelEngineStateProvider>()
                ))
                .As<ReelEngineComponentBase>()
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Registers per scope the provider registrar; the route and response providers for start
        /// game, spin, free spin and wheel spin; and the prize bar, icon, bet, nudge and milestone
        /// providers. Only the request DTO configuration is container-wide.
        /// </summary>
        private void RegisterProviders(ContainerBuilder builder)
        {
            builder.RegisterType<Slot421MaasProviderRegistrar>().As<IProviderRegistrar>().InstancePerLifetimeScope();
            
            builder.RegisterType<Slot421MaasRequestDtoConfiguration>().As<IMaasRequestDtoConfiguration>().SingleInstance();
            
            builder.RegisterType<Slot421StartGameRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421StartGameResponseProvider>().InstancePerLifetimeScope();
            
            builder.RegisterType<Slot421MaasSpinResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421MaasSpinRouteProvider>().InstancePerLifetimeScope();
            
            builder.RegisterType<Slot421MaasFreeSpinRouteProvider>()
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot421MaasWheelSpinRouteProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot421BonusProvider>().InstancePerLifetimeScope();
            
            builder.RegisterType<Slot421PrizeBarPositionProvider>().InstancePerLifetimeScope();

            builder.RegisterType<Slot421PrizeBarCacheIdsProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421PrizeBarBeltConfigProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421BeltConfigByGameModeProvider>().InstancePerLifetimeScope();
            
            builder.RegisterType<Slot421IconsProvider>().As<ISlot421IconsProvider>().InstancePerLifetimeScope();
            
            builder.RegisterType<Slot421BetProvider>().As<ISlot421BetProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421AverageBetDataProvider>().As<IAverageBetDataProvider>().InstancePerLifetimeScope();
            
            builder.RegisterType<Slot421NudgeProvider>().InstancePerLifetimeScope();

            builder.RegisterType<MilestoneStateProvider>().InstancePerLifetimeScope();
            builder.RegisterType<MilestoneConfigurationProvider>().InstancePerLifetimeScope();
            
            // One manager instance per scope answers requests for both MaasAverageBetManager and
            // GameFeatureManager.
            builder.RegisterType<MaasAverageBetManager>().AsSelf().As<GameFeatureManager>().InstancePerLifetimeScope();
        }
        
        /// <summary>
        /// Carts, controllers, sounds, config and data state for the prize bar live once per scope.
        /// Slot421PrizeBarConfig is built through its constructor, unlike the sections taken from
        /// the main config.
        /// </summary>
        private void RegisterPrizeBar(ContainerBuilder builder) {
            builder.RegisterType<Slot421CartsFactory>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421PrizeBarController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421CartSoundController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421PrizeBarComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421PrizeBarConfig>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421PrizeBarDataStateController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot421PrizeBarMoveController>().InstancePerLifetimeScope();
        }
        
        /// <summary>
        /// The scatter animation controller, its token provider, the icon animation provider and
        /// the fire ball controller each live once per scope. The fire ball config section comes
        /// from the main config.
        /// </summary>
        private void RegisterScatterIconsFlow(ContainerBuilder builder) {

            builder.RegisterType<Slot421ScatterIconAnimationController>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot421ScatterIconAnimationTokenProvider>().InstancePerLifetimeScope();
            builder.RegisterType<IconAnimationProvider>().As<IIconAnimationProvider>().InstancePerLifetimeScope();

            builder.RegisterType<Slot421FireBallController>()
                .InstancePerLifetimeScope();
        }
        
        private void RegisterSounds(ContainerBuilder builder) {
            // Built by lambda to pass three name strings along with the state listener and state
            // machine. Requests for AutoSpinsFreeSpinsSoundComponent receive this Slot421
            // component.
            builder.Register(c => new Slot421SoundComponent(
                    c.Resolve<SlotStateListenerComponent>(),
                    c.Resolve<IGameStateMachine>(),
                    "free_spins_bg",
                    "reels_spin_1",
                    "reels_spin_3"))
                .As<AutoSpinsFreeSpinsSoundComponent>()
                .InstancePerLifetimeScope();
        }

        #endregion
    }
}
