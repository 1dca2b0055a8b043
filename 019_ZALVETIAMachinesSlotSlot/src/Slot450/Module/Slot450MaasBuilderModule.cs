/*
 * Wires the Slot450 machine into an Autofac container. It loads a set of feature modules, then
 * registers components in groups: configuration sliced from one per-scope Slot450MainConfig, the
 * reel engine, MAAS route and response providers, workers, state-machine controllers, footer,
 * sounds, popups, and the frame, coin, character, wheel and meter features. Small workers are
 * registered under string names and composed into larger series and parallel composites. Those
 * composites are handed to transition and state controllers keyed by state names. Every lambda
 * resolves its dependencies only when the component is activated, so registration order matters
 * only where the same service is registered more than once.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Maas.Common;
using ZALVETIA.Machines.Shared.Maas.Modules;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Popups.StartSlot.DynamicClose.Data;
using ZALVETIA.Machines.Shared.Popups.StartSlot.DynamicClose.Module;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.AsyncCommunication.Components;
using ZALVETIA.Machines.Shared.Slot.BuyBonus.Module;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Shared.Slot.MinimalSlotGame.Extras;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.IconModel;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.TopTapesReplacer;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot143;
using ZALVETIA.Machines.Slot.Slot.Slot278;
using ZALVETIA.Machines.Slot.Slot.Slot321.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot421.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot450.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot450.Components;
using ZALVETIA.Machines.Slot.Slot.Slot450.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Character;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Character.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Processors;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Sticky.Processors;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Frames.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.SuperWheelMeter;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.SuperWheelMeter.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.UI;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Coins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Frames;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot450.Workers;
using Evtero;
using System.Linq;
using IReelEngine = ZALVETIA.Machines.Core.IReelEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Module
{
    /// <summary>
    /// Extends MultiEngineComponentsBuilderModule, whose Load runs first, so the registrations here
    /// come after the base module's and build on them.
    /// </summary>
    public class Slot450MaasBuilderModule : MultiEngineComponentsBuilderModule
    {
        /// <summary>
        /// These names link each RhombusWrapperReelsAreaIconMovementController registration to the
        /// StickyIconController that takes it by name, and that controller to the processors and
        /// workers that take it. Renaming one side without the other makes resolution fail when the
        /// consumer is activated. They are public so other code can resolve the same named
        /// services.
        /// </summary>
        public const string CoinsStickyController = "CoinsStickyController";
        public const string CoinsStickyMovement = "CoinsStickyMovement";
        public const string FramesFlyStickyController = "FramesFlyStickyController";
        public const string FramesFlyStickyMovement = "FramesFlyStickyMovement";
        public const string FramesIconAnimationMovement = "FramesIconAnimationMovement";
        public const string FramesIconAnimationStickyController = "FramesIconAnimationStickyController";
        public const string FramesStickyController = "FramesStickyController";
        public const string FramesStickyMovement = "FramesStickyMovement";

        /// <summary>
        /// Runs once when the container is built. Nothing is constructed here: each call only adds
        /// a registration, and instances are created later, per lifetime scope or per resolve, as
        /// each registration states.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Called first, so registrations added afterwards for the same service become the
            // default when a single instance is resolved, because Autofac uses the last
            // registration in that case.
            base.Load(builder);
            // Each RegisterModule call loads that module's own Load into this builder before the
            // next line runs, so its registrations also precede the ones below.
            builder.RegisterModule<MaasCommonSlotBuilderModule>();
            builder.RegisterModule<Slot450MaasModule>();
            builder.RegisterModule<PaytableModule>();
            builder.RegisterModule<Slot450FakeReelsModule>();
            builder.RegisterModule<Slot450StateMachineModule>();
            builder.RegisterModule<Slot450FreeSpinsModule>();
            builder.RegisterModule<Slot450JackpotModule>();
            builder.RegisterModule<Slot450FastSpinMaasModule>();
            builder.RegisterModule<Slot450LandingModule>();
            builder.RegisterModule<Slot450AnticipationModule>();
            builder.RegisterModule<DefaultBuyBonusConfigurationModule>();
            builder.RegisterType<RunnerComponentsLauncherComponent>().InstancePerLifetimeScope();
            builder.RegisterType<UpdateComponent>().InstancePerLifetimeScope();
            // Consumers that ask for SlotCenteringComponent receive the layout subclass. The
            // concrete type itself is not exposed, because As replaces the default
            // self-registration.
            builder.RegisterType<SlotCenteringComponentLayout>().As<SlotCenteringComponent>().InstancePerLifetimeScope();
            // Consumers that ask for DefaultIconModelComponent receive the multi-engine variant,
            // again without exposing the concrete type.
            builder.RegisterType<MultiEngineRightIconModelWithoutRecreationComponent>().As<DefaultIconModelComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450CustomBackgroundComponent>().InstancePerLifetimeScope();
            builder.RegisterType<LevelExperienceComponent>().InstancePerLifetimeScope();
            // The IReelSoundModel constructor argument is taken from the registration named
            // "FreeSpinsSounds" rather than from the default IReelSoundModel. The free-spin
            // animation component on the next registration uses the same named model.
            builder.RegisterType<Slot450MultiEngineScatterAnimationComponent>().As<ScatterAnimationComponent>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds")).InstancePerLifetimeScope();
            builder.RegisterType<Slot450MultiEngineFreeSpinAnimationComponent>().As<FreeSpinAnimationComponent>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds")).InstancePerLifetimeScope();
            // These helpers only add registrations, so their order does not matter for
            // dependencies between groups. For example, RegisterWorkers composes
            // "FramesInitWorker", which is registered later in RegisterFrameFeature.
            RegisterConfiguration(builder);
            RegisterReelEngine(builder);
            RegisterResponseProviders(builder);
            RegisterActionProviders(builder);
            RegisterTransitions(builder);
            RegisterWorkers(builder);
            RegisterFooter(builder);
            RegisterSounds(builder);
            RegisterConditions(builder);
            RegisterErrorHandlers(builder);
            RegisterCashIcons(builder);
            RegisterWelcomePopup(builder);
            RegisterTooltip(builder);
            RegisterFrameFeature(builder);
            RegisterCoinFeature(builder);
            RegisterCharacterFeature(builder);
            RegisterWheelFeature(builder);
            RegisterSpinRequestor(builder);
            RegisterSuperWheelMeterMilestone(builder);
        }

        private void RegisterConfiguration(ContainerBuilder builder)
        {
            builder.RegisterType<Slot450ParamsConfig>().InstancePerLifetimeScope();
            // Loads the machine's main config through the slot config manager, using the current
            // slot id, once per lifetime scope. Every registration below that reads
            // Slot450MainConfig therefore gets the same loaded object within a scope.
            builder.Register(c => c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot450MainConfig>(c.Resolve<ICurrentSlotIdStorage>().CurrentSlotId)).InstancePerLifetimeScope();
            // OnActivated calls PostConstruction on each new instance after its constructor runs
            // and before it is handed to the consumer, so consumers never see an instance that
            // skipped PostConstruction.
            builder.RegisterType<Slot450SlotParams>().As<IGraphicsSlotParams>().InstancePerLifetimeScope().OnActivated(h => h.Instance.PostConstruction());
            // Each of these lambdas exposes one sub-object of the main config as its own service.
            // Components can then depend on, for example, the icons or frames config directly.
            // Each sub-object is whatever the per-scope main config holds, so it is one object per
            // scope.
            builder.Register(c => c.Resolve<Slot450MainConfig>().Icons).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot450MainConfig>().AnticipationConfig).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot450MainConfig>().AnticipationConfig.AnticipationCalculatorConfig).InstancePerLifetimeScope();
            // Only the AnticipationConfiguration sub-object is published as IAnticipationConfig.
            // The two registrations above it expose the anticipation config and its calculator
            // config under their own types.
            builder.Register(c => c.Resolve<Slot450MainConfig>().AnticipationConfig.AnticipationConfiguration).As<IAnticipationConfig>().InstancePerLifetimeScope();
            // AsSelf plus As registers the same per-scope object under both its concrete type and
            // the interface, so both kinds of consumer share it.
            builder.Register(c => c.Resolve<Slot450MainConfig>().SwitcherConfig).AsSelf().As<IDefaultSwitcherConfig>().InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot450MainConfig>().JackpotsConfig).AsSelf().As<IJackpotPopupTypeMapping>().InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot450MainConfig>().FramesConfig).AsSelf().InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot450MainConfig>().CoinsConfig).AsSelf().InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot450MainConfig>().CharacterConfig).AsSelf().InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot450MainConfig>().WheelConfig).AsSelf().InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot450MainConfig>().SuperWheelMeterConfig).AsSelf().InstancePerLifetimeScope();
        }

        private void RegisterReelEngine(ContainerBuilder builder)
        {
            // Publishes the container's IMultiReelEngine also as IUpdatable. Because As replaces
            // the default service, this registration does not provide IMultiReelEngine itself. The
            // Resolve inside the lambda therefore reaches a different registration rather than
            // calling itself. SingleInstance keeps the first engine it resolves for the life of
            // the container.
            builder.Register<IMultiReelEngine>(c => c.Resolve<IMultiReelEngine>()).As<IUpdatable>().SingleInstance();
            builder.RegisterType<MultiEngineDefaultReelEngineComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot143ReelEngineOffsetCalculator>().As<IRhombusReelEngineOffsetCalculator>().InstancePerLifetimeScope();
            // Built by hand so that ParamsConfig.ReelsHeight, a value read from the main config,
            // can be passed as the last constructor argument. The other arguments are resolved by
            // type. The result is exposed only as ReelEngineComponentBase.
            builder.Register(c => new Slot321ReelEngineComponent(c.Resolve<Game>(), c.Resolve<IMultiEngineIconRenderObjects>(), c.Resolve<IMultiIconModel>(), c.Resolve<IMultiReelsConfigs>(), c.Resolve<IMultiEngineIconEnumerators>(), c.Resolve<IRhombusReelEngineOffsetCalculator>(), c.Resolve<Slot450MainConfig>().ParamsConfig.ReelsHeight)).As<ReelEngineComponentBase>().InstancePerLifetimeScope();
            // The decorator is registered as itself and as IRhombusReelEngine. The frame and coin
            // movement controllers below resolve IRhombusReelEngine and so receive this decorator.
            builder.RegisterType<RhombusReelEngineDecoratorComponent>().AsSelf().As<IRhombusReelEngine>().InstancePerLifetimeScope();
        }

        private void RegisterResponseProviders(ContainerBuilder builder)
        {
            builder.RegisterType<Slot450MaasProviderRegistrar>().As<IProviderRegistrar>().InstancePerLifetimeScope();
            // SingleInstance, unlike the per-scope providers around it, so one request DTO
            // configuration is shared by every lifetime scope of the container.
            builder.RegisterType<Slot450MaasRequestDtoConfiguration>().As<IMaasRequestDtoConfiguration>().SingleInstance();
            builder.RegisterType<Slot450StartGameRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450StartGameResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450MaasSpinResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450MaasSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450MaasFreeSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450MaasWheelSpinRouteProvider>().InstancePerLifetimeScope();
            // The frame, coin-award, coin-replacement and bet providers are exposed only through
            // their ISlot450 interfaces. Consumers must depend on the interface to receive them.
            builder.RegisterType<Slot450FramesProvider>().As<ISlot450FrameProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450CoinsAwardProvider>().As<ISlot450CoinsAwardProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450CoinReplacementsProvider>().As<ISlot450CoinReplacementsProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450BetProvider>().As<ISlot450BetProvider>().InstancePerLifetimeScope();
            builder.RegisterType<MilestoneStateProvider>().InstancePerLifetimeScope();
            builder.RegisterType<MilestoneConfigurationProvider>().InstancePerLifetimeScope();
            // One per-scope average-bet manager serves consumers of both its concrete type and
            // GameFeatureManager.
            builder.RegisterType<MaasAverageBetManager>().AsSelf().As<GameFeatureManager>().InstancePerLifetimeScope();
            // The bet manager as the coins' data provider reads it.
            builder.RegisterType<BetManagerProvider>().As<IBetManagerProvider>().InstancePerLifetimeScope();
        }

        private void RegisterErrorHandlers(ContainerBuilder builder)
        {
            builder.RegisterType<SlotErrorHandler>().InstancePerLifetimeScope();
        }

        private void RegisterConditions(ContainerBuilder builder)
        {
			// The registrar is exposed as IConditionRegistrar. The condition names used by
			// SingleConditionalWorker below, such as "IsExtraWin" and
			// "HasBonusAccumulatedWinNoFs", are looked up through IConditionProvider when those
			// workers run.
			builder.RegisterType<Slot450ConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();
        }

        private void RegisterWorkers(ContainerBuilder builder)
        {
            // ForKeyed with the string "StartRegularSpin" matches the Named registration in
            // RegisterActionProviders, since Autofac treats a name as a string key. The start
            // worker therefore receives Slot450StartRegularSpinActionProvider.
            builder.RegisterType<SlotActionWorker>().Named<IWorker>("SlotStart").InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForKeyed <ISlotActionProvider>("StartRegularSpin"));
            // The stop worker takes the action provider keyed by SpinType.Regular, which is
            // Slot450StopRegularSpinActionProvider. That provider is registered without a
            // lifetime, so each stop worker gets its own instance.
            builder.RegisterType<Slot450RegularSpinStopWorker>().Named<IWorker>("SlotStop").InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForKeyed <ISlotActionProvider>(SpinType.Regular));
            // Built by hand to pass the regular icon set from the main config to the top-tapes
            // replacer worker.
            builder.Register(c => new MultiEngineTopTapesReplacerWorker(c.Resolve<IMultiEngineTopTapesReplacer>(), c.Resolve<Slot450MainConfig>().Icons.RegularIcons)).Named<IWorker>("MultiEngineTopTapesReplacerWorker").InstancePerLifetimeScope();
            // "SlotInitWorker" groups the top-tapes replacer, the frames init worker and the
            // super-wheel meter init worker in a CompositeParallelWorker. It is the worker for the
            // InitGame to Idle transition. Every name is resolved when this composite is built, so
            // each must already be registered in the container by then, or Autofac throws at
            // activation.
            builder.Register(c => new CompositeParallelWorker(c.ResolveNamed<IWorker>("MultiEngineTopTapesReplacerWorker"), c.ResolveNamed<IWorker>("FramesInitWorker"), c.ResolveNamed<IWorker>("SuperWheelMeterInitWorker"))).Named<IWorker>("SlotInitWorker").InstancePerLifetimeScope();
            // The same top-tapes replacer instance within a scope is paired with the free-spin
            // frames init worker for the InitGame to FreeSpinRecovery transition.
            builder.Register(c => new CompositeParallelWorker(c.ResolveNamed<IWorker>("MultiEngineTopTapesReplacerWorker"), c.ResolveNamed<IWorker>("FreeSpinFramesInitWorker"))).Named<IWorker>("FreeSpinsRecoveryWorker").InstancePerLifetimeScope();
            // "CompositeSlotStop" puts the free-spin frames update before "SlotStop" and drives
            // the MakeRequest to Stop transition for regular spins.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("FreeSpinFramesUpdateWorker"), c.ResolveNamed<IWorker>("SlotStop"))).Named<IWorker>("CompositeSlotStop").InstancePerLifetimeScope();
            // This registration builds the same sequence as "CompositeSlotStop" under a different
            // name. Each composite is its own per-scope instance, but they share the inner
            // per-scope workers.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("FreeSpinFramesUpdateWorker"), c.ResolveNamed<IWorker>("SlotStop"))).Named<IWorker>("CompositeSlotStopFreeSpin").InstancePerLifetimeScope();
            // Ending a regular spin, in argument order: the footer goes to busy-stop and the
            // fast-spin button is disabled. Frames and then coins are updated, fast spin is
            // re-enabled and the footer returns to idle-spin. Last, win lines and the footer
            // update are grouped in parallel with "ExtraWin", which is wrapped so it runs only
            // when the "IsExtraWin" condition holds.
            builder.Register(c => new CompositeSeriesWorker(
            c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
            c.ResolveNamed<IWorker>("DisableFastSpinButtonWorker"),
            c.ResolveNamed<IWorker>("FramesUpdateWorker"), 
            c.ResolveNamed<IWorker>("CoinsWorker"), 
            c.ResolveNamed<IWorker>("EnableFastSpinButtonWorker"),
            c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"),
            new CompositeParallelWorker(
                c.ResolveNamed<IWorker>("WinLinesWorker"), 
                c.ResolveNamed<IWorker>("UpdateFooterWorker"),
                new SingleConditionalWorker(c.ResolveNamed<IWorker>("ExtraWin"), c.Resolve<IConditionProvider>(), "IsExtraWin")))).Named<IWorker>("RegularSpinToIdleWorker").InstancePerLifetimeScope();
            // For the Scatter state, the free-spins trigger popup comes before resetting the
            // frames.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Popup_TriggerFreeSpins_ShowPopup"), c.ResolveNamed<IWorker>("ResetFramesWorker"))).Named<IWorker>("CompositeScatterWorker").InstancePerLifetimeScope();  
            builder.RegisterType<Slot450WinLinesWorker>().Named<IWorker>("WinLinesWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot450UpdateFooterWorker>().Named<IWorker>("UpdateFooterWorker").InstancePerLifetimeScope();
            // The scatter animation worker uses the "RegularSounds" model, while the scatter
            // animation component above uses "FreeSpinsSounds".
            builder.RegisterType<Slot450ScatterAnimationWorker>().Named<IWorker>("ScatterAnimationWorker").InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"));
            // The wheel worker and its recovery worker are published under the generic names
            // "BonusWorker" and "BonusRecovery" that the bonus composites below resolve.
            builder.RegisterType<Slot450WheelWorker>().Named<IWorker>("BonusWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot450WheelRecoveryWorker>().Named<IWorker>("BonusRecovery").InstancePerLifetimeScope();
            builder.RegisterType<Slot450DisableFastSpinButtonWorker>().Named<IWorker>("DisableFastSpinButtonWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot450EnableFastSpinButtonWorker>().Named<IWorker>("EnableFastSpinButtonWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot450CharacterWinWheelWorker>().Named<IWorker>("CharacterWinWheelWorker").InstancePerLifetimeScope();
            // The Bonus state's composite, in argument order: footer to busy-stop, frames update
            // and coins. Then win lines, footer update, conditional extra win and scatter
            // animation are grouped in parallel. Next the character wheel win is paired with the
            // meter update, and the frames reset is paired with the wheel start popup. The wheel
            // itself follows, then the end popup only when "HasBonusAccumulatedWinNoFs" holds, and
            // last a meter re-init. Unlike the regular composite, it does not toggle fast spin or
            // return the footer to idle.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"), c.ResolveNamed<IWorker>("FramesUpdateWorker"), c.ResolveNamed<IWorker>("CoinsWorker"), new CompositeParallelWorker(c.ResolveNamed<IWorker>("WinLinesWorker"), c.ResolveNamed<IWorker>("UpdateFooterWorker"), new SingleConditionalWorker(c.ResolveNamed<IWorker>("ExtraWin"), c.Resolve<IConditionProvider>(), "IsExtraWin"), c.ResolveNamed<IWorker>("ScatterAnimationWorker")), new CompositeParallelWorker(c.ResolveNamed<IWorker>("CharacterWinWheelWorker"), c.ResolveNamed<IWorker>("SuperWheelMeterUpdateWorker")), new CompositeParallelWorker(c.ResolveNamed<IWorker>("ResetFramesWorker"), c.ResolveNamed<IWorker>("ShowWheelStartPopup")), c.ResolveNamed<IWorker>("BonusWorker"), new SingleConditionalWorker(c.ResolveNamed<IWorker>("ShowWheelEndPopup"), c.Resolve<IConditionProvider>(), "HasBonusAccumulatedWinNoFs"), c.ResolveNamed<IWorker>("SuperWheelMeterInitWorker"))).Named<IWorker>("BonusCompositeWorker").InstancePerLifetimeScope();
            // "UpdateFooterWorker" is resolved twice, before and after wheel recovery. Because it
            // is per lifetime scope, both positions hold the same instance within a scope.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"), c.ResolveNamed<IWorker>("UpdateFooterWorker"), c.ResolveNamed<IWorker>("BonusRecovery"), c.ResolveNamed<IWorker>("UpdateFooterWorker"), c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"))).Named<IWorker>("BonusRecoveryCompositeWorker").InstancePerLifetimeScope();
            // Both popup workers reuse the generic Slot421 popup worker with a Unit payload. The
            // popup controllers they open are registered ExternallyOwned in RegisterWheelFeature,
            // so the container does not dispose them.
            builder.RegisterType<Slot421ShowPopupWorker<Slot450WheelStartPopupController, Unit>>().Named<IWorker>("ShowWheelStartPopup").InstancePerLifetimeScope();
            builder.RegisterType<Slot421ShowPopupWorker<Slot450WheelEndPopupController, Unit>>().Named<IWorker>("ShowWheelEndPopup").InstancePerLifetimeScope();
            builder.RegisterType<Slot450SuperWheelMeterInitWorker>().Named<IWorker>("SuperWheelMeterInitWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot450SuperWheelMeterUpdateWorker>().Named<IWorker>("SuperWheelMeterUpdateWorker").InstancePerLifetimeScope();

        }

        private void RegisterTransitions(ContainerBuilder builder)
        {
            // Each WorkerTransitionController below is a separate registration of
            // ITransitionController. A consumer that resolves the whole collection receives all of
            // them, and each pairs one named worker with a TransitionIndex built from a transition
            // type and its from and to state names.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("SlotInitWorker"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<InitToIdle<SpinResponse>>("InitGame", "Idle")));
			
			// Leaving Idle for MakeRequest runs "SlotStart", which starts the regular spin through
			// its action provider.
			builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("SlotStart"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<IdleToMakeRequest>("Idle", "MakeRequest")));

            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("FreeSpinsRecoveryWorker"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<InitToFreeSpinRecovery<SpinResponse>>("InitGame", "FreeSpinRecovery")));

            // MakeRequest to Stop for a regular spin runs the composite that updates free-spin
            // frames before stopping.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeSlotStop"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopRegularSpin<SpinResponse>>("MakeRequest", "Stop")));
            
            // The call order in this chain differs from its neighbours but the result is the same,
            // since each fluent call adds to one registration.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("RegularSpinToIdleWorker"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<RegularSpinToIdle<SpinResponse>>("RegularSpin", "Idle")))
                .InstancePerLifetimeScope();  
            
            // WorkerStateMachineController pairs a named worker with a state name, given as a
            // TypedParameter of type string, rather than with a from and to transition.
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeScatterWorker"))
                .WithParameter(TypedParameter.From("Scatter"));            
           
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("BonusCompositeWorker"))
                .WithParameter(TypedParameter.From("Bonus"));
            
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("BonusRecoveryCompositeWorker"))
                .WithParameter(TypedParameter.From("BonusRecovery"));
            
            // Uses the same MakeRequest to Stop state pair as the regular-spin stop above but a
            // different transition type, MakeRequestToStopBonus. That transition runs the plain
            // "SlotStop" worker without the free-spin frames update.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("SlotStop"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopBonus<SpinResponse>>("MakeRequest", "Stop")));
        }

        private void RegisterActionProviders(ContainerBuilder builder)
        {
            // The start provider receives the "RegularSounds" model and the coins' sticky icon
            // controller by name, so it works on the same per-scope coins controller used by the
            // coin processor and award controller.
            builder.RegisterType<Slot450StartRegularSpinActionProvider>().Named<ISlotActionProvider>("StartRegularSpin").InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                .WithParameter(ResolvedParameter.ForNamed<IStickyIconController>(CoinsStickyController));
            // Registered under both the name "StopRegularSpin" and the key SpinType.Regular. With
            // no lifetime call it uses Autofac's default, a new instance per resolve.
            builder.RegisterType<Slot450StopRegularSpinActionProvider>().Named<ISlotActionProvider>("StopRegularSpin").Keyed<ISlotActionProvider>(SpinType.Regular)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds")); 
            // Exposed both as itself and as the win-line action provider interface, with the
            // "RegularSounds" model injected.
            builder.RegisterType<Slot450RegularWinLineActionProvider>().AsSelf().As<ISlotActionProvider<WinLineActionType>>().InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"));
        }

        private void RegisterFooter(ContainerBuilder builder)
        {
            // The Slot450 subclass is returned wherever TotalWinAnimationComponentNew is
            // requested.
            builder.RegisterType<Slot450TotalWinAnimationComponentNew>().As<TotalWinAnimationComponentNew>().InstancePerLifetimeScope();
            // The footer component is a generic footer closed over the Slot450
            // total-win-without-lines variant and exposed as FooterComponent.
            builder.RegisterType<Slot450DefaultFooterWithGameStateMachineWithText<Slot450DefaultFooterWithTotalWinWithoutLinesWithText>>().As<FooterComponent>().InstancePerLifetimeScope();
            // The footer as the bet change component and the wheel's workers take it (the builder lists the decorator).
            builder.RegisterType<SpinStopFooterDecoratorComponent>().AsSelf().As<ISpinStopFooter>().InstancePerLifetimeScope();

        }

        private void RegisterSounds(ContainerBuilder builder)
        {
            // Built by hand to pass three sound names, in this positional order, along with the
            // slot state listener.
            builder.Register(c => new AutoSpinsFreeSpinsSoundComponent(c.Resolve<SlotStateListenerComponent>(), "reels_spin_2", "reels_spin_1", "reels_spin_3")).InstancePerLifetimeScope();
        }

        private void RegisterCashIcons(ContainerBuilder builder)
        {
            builder.RegisterType<DefaultCashIconsController>().As<ICashIconsController>().InstancePerLifetimeScope();
            // ToList copies the configured coin icons into a new list for the cash icons
            // component. The component also receives the start-game response provider.
            builder.Register(c => new Slot450CashIconsComponent(c.Resolve<ICashIconsController>(), c.Resolve<Slot450MainConfig>().Icons.Coins.ToList(), c.Resolve<IResponseProvider<Slot450MaasStartGameModel>>())).InstancePerLifetimeScope();
        }

        private void RegisterWelcomePopup(ContainerBuilder builder)
        {
            // The welcome popup module is loaded with a closing structure chosen by enum value.
            builder.RegisterModule(new DynamicCloseStartSlotPopupModule(StartSlotClosingStructureType.WithSlotSoundsAndWithGameEssentialDataOrTimeout));
            // The Slot278 popup validator is reused for this machine through
            // IStartSlotPopupValidator.
            builder.RegisterType<Slot278StartSlotPopupValidator>().As<IStartSlotPopupValidator>()
                .InstancePerLifetimeScope();
            builder.RegisterType<ConditionalWelcomeSoundComponent>().InstancePerLifetimeScope();
        }

        private void RegisterTooltip(ContainerBuilder builder)
        {
            // The string "tooltip_btn" is passed to the tooltip component together with the touch
            // area provider and the event aggregator.
            builder.Register(c => new InfoTooltipWithButtonCloseComponent(c.Resolve<ITouchAreaProvider>(), c.Resolve<Slots.Common.IEventAggregator>(), "tooltip_btn")).InstancePerLifetimeScope();

            // ExternallyOwned means the container never disposes paytable popup controllers. With
            // no lifetime call, each resolve creates a new one.
            builder.RegisterType<DynamicPaytablePopupWithCloseSoundController<DynamicPaytablePopupWithArrowSounds>>().As<PaytablePopupController>().ExternallyOwned();
        }

        private void RegisterFrameFeature(ContainerBuilder builder)
        {
            // The frame workers published here are the names that the composites in
            // RegisterWorkers resolve: "FramesInitWorker", "FramesUpdateWorker",
            // "ResetFramesWorker", "FreeSpinFramesUpdateWorker" and "FreeSpinFramesInitWorker".
            builder.RegisterType<Slot450FramesInitWorker>().Named<IWorker>("FramesInitWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot450FramesUpdateWorker>().Named<IWorker>("FramesUpdateWorker").InstancePerLifetimeScope();
            // The reset worker and the end-free-spins worker below take the main frames sticky
            // controller, so they act on the same frames as the sticky icon processor.
            builder.RegisterType<Slot450ResetFramesWorker>().Named<IWorker>("ResetFramesWorker").InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IStickyIconController>(FramesStickyController));
            builder.RegisterType<Slot450FreeSpinFramesWorker>().Named<IWorker>("FreeSpinFramesUpdateWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot450FreeSpinsRecoveryWorker>().Named<IWorker>("FreeSpinFramesInitWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot450EndFreeSpinsWorker>().Named<IWorker>("FreeSpinEndWorker").InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IStickyIconController>(FramesStickyController));
            // The icon animation controller uses its own sticky controller, which is backed by the
            // FramesIconHolder movement registered at the end of this method.
            builder.RegisterType<Slot450FrameIconAnimationController>().InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IStickyIconController>(FramesIconAnimationStickyController));
            builder.RegisterType<Slot450BetChangeComponent>().InstancePerLifetimeScope();
            // This registration and the one two lines down both provide
            // ISlot450StickyIconProcessor. Autofac returns the later one, which has the frames
            // sticky controller injected, when a single instance is resolved. Both appear when the
            // collection is resolved.
            builder.RegisterType<Slot450StickyIconProcessor>().As<ISlot450StickyIconProcessor>().InstancePerLifetimeScope();
            // The three frame movement controllers differ only in the holder taken from
            // FramesConfig: FramesHolder, FramesUpgradeHolder and FramesIconHolder. All three
            // share the rhombus decorator, the reel engine, the scene provider and the mystery
            // icon id.
            builder.Register(c => new RhombusWrapperReelsAreaIconMovementController(c.Resolve<IRhombusReelEngine>(), c.Resolve<IFramePulse>(), c.Resolve<IReelEngine>(), c.Resolve<ISlotSceneProvider>(), c.Resolve<Slot450MainConfig>().FramesConfig.FramesHolder, c.Resolve<Slot450MainConfig>().Icons.MysteryIconId)).Named<IIconMovementController>(FramesStickyMovement).InstancePerLifetimeScope();
            // Each StickyIconController registration gets its movement controller by name. The
            // same class is therefore registered three times, once per holder, under three
            // different names.
            builder.RegisterType<StickyIconController>().Named<IStickyIconController>(FramesStickyController).InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(FramesStickyMovement));
            builder.RegisterType<Slot450StickyIconProcessor>().As<ISlot450StickyIconProcessor>().InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IStickyIconController>(FramesStickyController));
            builder.RegisterType<Slot450StickyIconsController>().As<ISlot450StickyIconController>().InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IStickyIconController>(FramesStickyController));
            // The "fly" movement uses the upgrade holder, and its controller is injected only into
            // the fly processor.
            builder.Register(c => new RhombusWrapperReelsAreaIconMovementController(c.Resolve<IRhombusReelEngine>(), c.Resolve<IFramePulse>(), c.Resolve<IReelEngine>(), c.Resolve<ISlotSceneProvider>(), c.Resolve<Slot450MainConfig>().FramesConfig.FramesUpgradeHolder, c.Resolve<Slot450MainConfig>().Icons.MysteryIconId)).Named<IIconMovementController>(FramesFlyStickyMovement).InstancePerLifetimeScope();
            builder.RegisterType<StickyIconController>().Named<IStickyIconController>(FramesFlyStickyController).InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(FramesFlyStickyMovement));
            builder.RegisterType<Slot450StickyIconFlyProcessor>().As<ISlot450StickyIconFlyProcessor>().InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IStickyIconController>(FramesFlyStickyController));
            builder.Register(c => new RhombusWrapperReelsAreaIconMovementController(c.Resolve<IRhombusReelEngine>(), c.Resolve<IFramePulse>(), c.Resolve<IReelEngine>(), c.Resolve<ISlotSceneProvider>(), c.Resolve<Slot450MainConfig>().FramesConfig.FramesIconHolder, c.Resolve<Slot450MainConfig>().Icons.MysteryIconId)).Named<IIconMovementController>(FramesIconAnimationMovement).InstancePerLifetimeScope();
            builder.RegisterType<StickyIconController>().Named<IStickyIconController>(FramesIconAnimationStickyController).InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(FramesIconAnimationMovement));
        }

        private void RegisterCoinFeature(ContainerBuilder builder)
        {
            builder.RegisterType<Slot450CoinsWorker>().Named<IWorker>("CoinsWorker").InstancePerLifetimeScope();
            // The coins movement controller is built like the frame ones but uses
            // CoinsConfig.CoinsHolder.
            builder.Register(c => new RhombusWrapperReelsAreaIconMovementController(c.Resolve<IRhombusReelEngine>(), c.Resolve<IFramePulse>(), c.Resolve<IReelEngine>(), c.Resolve<ISlotSceneProvider>(), c.Resolve<Slot450MainConfig>().CoinsConfig.CoinsHolder, c.Resolve<Slot450MainConfig>().Icons.MysteryIconId)).Named<IIconMovementController>(CoinsStickyMovement).InstancePerLifetimeScope();
            
            builder.RegisterType<StickyIconController>().Named<IStickyIconController>(CoinsStickyController).InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(CoinsStickyMovement));
            builder.RegisterType<Slot450CoinDuplicationController>().As<ISlot450CoinDuplicationController>().InstancePerLifetimeScope();
            // The coin processor and the award controller both take "CoinsStickyController", so
            // within a scope they share it with the start-spin action provider.
            builder.RegisterType<Slot450CoinsProcessor>().As<ISlot450CoinsProcessor>().InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IStickyIconController>(CoinsStickyController));
            builder.RegisterType<Slot450CoinDataProvider>().As<ISlot450CoinDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450CoinReplacementController>().As<ISlot450CoinReplacementController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450CoinsAwardController>().As<ISlot450CoinsAwardController>().InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IStickyIconController>(CoinsStickyController));
        }

        private void RegisterCharacterFeature(ContainerBuilder builder)
        {
            // Built by hand to pass CharacterConfig.CharacterId as a value. The whole main config
            // is passed as well.
            builder.Register(c => new Slot450CharacterController(c.Resolve<Slot450MainConfig>().CharacterConfig.CharacterId, c.Resolve<ISlotSceneProvider>(), c.Resolve<Slot450MainConfig>())).InstancePerLifetimeScope();
            builder.RegisterType<Slot450CharacterIdleAnimationHandler>().InstancePerLifetimeScope();
        }

        private void RegisterWheelFeature(ContainerBuilder builder)
        {
            builder.RegisterType<Slot450WheelProcessor>().InstancePerLifetimeScope();
            // The generic popup controller base and the start and end popup controllers are
            // ExternallyOwned, so the container does not dispose them, and each resolve creates a
            // new one.
            builder.RegisterType<Slot450WheelPopupControllerBase<Slot450WheelPopupBase, string>>().ExternallyOwned();
            builder.RegisterType<Slot450WheelStartPopupController>().ExternallyOwned();
            builder.RegisterType<Slot450WheelEndPopupController>().ExternallyOwned();
            builder.RegisterType<Slot450WheelScreenUiController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450WheelScreenUiControl>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450WheelPrizeCollector>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450BonusDataProvider>().InstancePerLifetimeScope();
            // With no lifetime call, each resolve of ISlot450WheelDataProvider creates a new
            // provider, unlike the per-scope wheel components around it.
            builder.RegisterType<Slot450WheelDataProvider>().As<ISlot450WheelDataProvider>();
            builder.RegisterType<Slot450WheelShowComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450WheelInitialResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450WheelSoundController>().InstancePerLifetimeScope();
        }

        private void RegisterSuperWheelMeterMilestone(ContainerBuilder builder)
        {
            builder.RegisterType<Slot450MilestoneProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot450MilestoneController>().InstancePerLifetimeScope();
        }

        private void RegisterSpinRequestor(ContainerBuilder builder)
        {
            // Registered only as itself, so ISpinRequestor<SpinResponse> consumers reach it
            // through the multi-engine decorator on the next line.
            builder.RegisterType<MaasSpinRequestor>().InstancePerLifetimeScope();
            // The decorator wraps the MAAS requestor together with the response holder, reel
            // mapping, reel engine, slot params and spin response provider. The final -1 is passed
            // as given.
            builder.Register(c => new MultiEngineDecoratorSpinRequestor(c.Resolve<MaasSpinRequestor>(), c.Resolve<IMultiEngineResponseHolder>(), c.Resolve<IMultiEngineReelMapping>(), c.Resolve<IMultiReelEngine>(), c.Resolve<IMultiEngineSlotParams>(), c.Resolve<IResponseProvider<SpinResponse>>(), -1)).As<ISpinRequestor<SpinResponse>>().InstancePerLifetimeScope();
        }
    }
}
