/*
 * Registers, with Autofac, the services of one multi-engine slot game that talks to a MaaS
 * backend: config objects, reel engine helpers, request and response providers, action providers,
 * workers, state-machine transitions, footer, sounds, conditions and feature controllers. Load
 * first runs the base module and a set of child modules, then the private Register helpers. Named
 * workers are built into composite workers, and those composites are handed to transition and
 * state controllers by name, so the name strings tie the sections together. Most services live
 * once per lifetime scope, so components resolved in the same scope share the same config,
 * controller and provider instances.
 */
using System.Linq;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Maas.Common;
using ZALVETIA.Machines.Shared.Maas.Modules;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.AsyncCommunication.Components;
using ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Shared.Slot.CheatArea.Conventions;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.IconModel;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Slot.SlotEventSenders;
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
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot278;
using ZALVETIA.Machines.Slot.Slot.Slot354.StartSlot;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot417.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot442.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot442.Cheats;
using ZALVETIA.Machines.Slot.Slot.Slot442.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot442.Components;
using ZALVETIA.Machines.Slot.Slot.Slot442.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.BowlMilestone.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.BowlMilestone.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.DoublePayingSymbols.Controller;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.FlyingGem.Controller;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.LowIconReplacement.Controller;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Meter;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.ScatteredRandomWilds;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.ScatteredRandomWilds.Controller;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.StickyTallWild.Controller;
using ZALVETIA.Machines.Slot.Slot.Slot442.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot442.IconEnumerator;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using ZALVETIA.Machines.Slot.Slot.Slot442.MultiEngine.Actions.Symbols;
using ZALVETIA.Machines.Slot.Slot.Slot442.Module;
using ZALVETIA.Machines.Slot.Slot.Slot442.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Providers.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot442.Workers;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Module
{
    /// <summary>
    /// Autofac module for this slot. It builds on the multi-engine component registrations of its
    /// base class and adds or replaces the game-specific pieces.
    /// </summary>
    public class Slot442MaasBuilderModule : MultiEngineComponentsBuilderModule
    {
        /// <summary>
        /// Registration order matters when a service is registered more than once. Autofac gives a
        /// single dependency the last registration made, and exposes all of them only through a
        /// collection.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Runs first so the base registrations exist before the ones below. Any service
            // registered again here then comes after the base entry.
            base.Load(builder);
            
            // Child modules bring in the shared MaaS slot services, paytable, state machine, free
            // spins, respins, fast spin, landing, start popup and average-bet info. Several names
            // used below, such as the footer and popup workers, are only usable if some
            // registration in the container carries them.
            builder.RegisterModule<MaasCommonSlotBuilderModule>();
            builder.RegisterModule<Slot442MaasModule>();
            builder.RegisterModule<PaytableModule>();
            builder.RegisterModule<Slot442FakeReelsModule>();
            builder.RegisterModule<Slot442StateMachineModule>();
            builder.RegisterModule<Slot442FreeSpinsModule>();
            builder.RegisterModule<Slot442ReSpinsModule>();
            builder.RegisterModule<Slot442FastSpinMaasModule>();
            builder.RegisterModule<Slot442LandingModule>();
            builder.RegisterModule<StartSlotPopupModule>();
            builder.RegisterModule<AverageBetInfoModule>();
            
            // No lifetime is given, so each resolve creates a new controller. ExternallyOwned
            // keeps Autofac from disposing it when the scope ends, which leaves disposal to
            // whoever resolves it.
            builder.RegisterType<DynamicPaytablePopupWithCloseSoundController<DynamicPaytablePopupWithArrowSounds>>()
                .As<PaytablePopupController>()
                .ExternallyOwned();

            // The background and fly controllers are per scope, so every component in one scope
            // shares the same instance and its state.
            builder.RegisterType<Slot442BackgroundController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442FlyController>()
                .InstancePerLifetimeScope();
            
            // Same ownership rule as the paytable controller: a new instance per resolve, never
            // disposed by the container.
            builder.RegisterType<Slot354ShowStartSlotPopupController>()
                .As<ShowStartSlotPopupController>()
                .ExternallyOwned();
            
            // The validator is reused from another slot's namespace and exposed only through the
            // validator interface.
            builder.RegisterType<Slot278StartSlotPopupValidator>()
                .As<IStartSlotPopupValidator>()
                .InstancePerLifetimeScope();

            builder.RegisterType<RunnerComponentsLauncherComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<UpdateComponent>()
                .InstancePerLifetimeScope();

            // Consumers asking for the base centering or icon-model component get these subclasses
            // instead, one per scope.
            builder.RegisterType<SlotCenteringComponentLayout>()
                .As<SlotCenteringComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<MultiEngineRightIconModelWithoutRecreationComponent>()
                .As<DefaultIconModelComponent>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442CustomBackgroundComponent>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<LevelExperienceComponent>()
                .InstancePerLifetimeScope();
            
            // The constructor's IReelSoundModel parameter is filled with the registration named
            // "FreeSpinsSounds" rather than the default one. The free-spin animation below does
            // the same, while the regular-spin providers use "RegularSounds".
            builder.RegisterType<Slot442MultiEngineScatterAnimationComponent>()
                .As<ScatterAnimationComponent>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442MultiEngineFreeSpinAnimationComponent>()
                .As<FreeSpinAnimationComponent>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();
            
            // Built by hand because one constructor argument is a fixed string that Autofac could
            // not supply. The other two come from the scope.
            builder.Register(c => 
                    new InfoTooltipWithButtonCloseComponent(
                        c.Resolve<ITouchAreaProvider>(),
                        c.Resolve<Slots.Common.IEventAggregator>(),
                        "tooltip_btn"))
                .InstancePerLifetimeScope();

            
            
            // The helpers run after the child modules. Each one groups the registrations for one
            // area and has no return value.
            RegisterConfiguration(builder);
            RegisterReelEngine(builder);
            RegisterResponseProviders(builder);
            RegisterSpinRequestor(builder);
            RegisterActionProviders(builder);
            RegisterTransitions(builder);
            RegisterWorkers(builder);
            RegisterFooter(builder);
            RegisterSounds(builder);
            RegisterConditions(builder);
            RegisterErrorHandlers(builder);
            RegisterCashIcons(builder);
            RegisterStickyTallWild(builder);
            RegisterScatteredRandomWilds(builder);
            RegisterLowIconReplacement(builder);
            RegisterDoublePayingSymbol(builder);
            RegisterMilestones(builder);

            // Replaces the reel cheat naming rules with this slot's version for anyone resolving
            // the interface.
            builder.RegisterType<Slot442MaasReelCheatNameConventions>()
                .As<IReelCheatNameConventions>()
                .InstancePerLifetimeScope();
            
            // The lambda resolves Slot442IconsConfig twice, but inside one scope both calls return
            // the same instance. ToArray turns the priority ids into the array type the
            // constructor takes.
            builder.Register(c => 
                    new MultiEnginePriorityUpperOrderedLeftToRightDrawOrderComponent(
                        c.Resolve<Slot442IconsConfig>().RegularIcons,
                        c.Resolve<Slot442IconsConfig>().PriorityIconIds.ToArray()))
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Config registrations. The main config is loaded once per scope, and the sub-configs
        /// below are read from that same loaded object.
        /// </summary>
        private void RegisterConfiguration(ContainerBuilder builder)
        {
            builder.RegisterType<Slot442ParamsConfig>()
                .InstancePerLifetimeScope();

            // The config is loaded on first resolve in each scope. The key is the slot id held by
            // ICurrentSlotIdStorage at that moment, so the id must be set before anything in the
            // scope asks for the config.
            builder.Register(c => c.Resolve<ISlotConfigManager>()
                                   .LoadCustomConfig<Slot442MainConfig>(c.Resolve<ICurrentSlotIdStorage>().CurrentSlotId))
                   .InstancePerLifetimeScope();

            // Exposed only as IGraphicsSlotParams. OnActivated calls PostConstruction once on each
            // new instance, which means once per scope here.
            builder.RegisterType<Slot442SlotParams>()
                   .As<IGraphicsSlotParams>()
                   .OnActivated(h => h.Instance.PostConstruction())
                   .InstancePerLifetimeScope();

            // The Icons, SwitcherConfig and StackedReelsFeatureConfig registrations hand out
            // properties of the scope's main config. Changing one of them changes what every
            // holder of the main config sees.
            builder.Register(c => c.Resolve<Slot442MainConfig>().Icons)
                   .InstancePerLifetimeScope();

            // One object serves two services. It resolves both as its own type and as
            // IDefaultSwitcherConfig.
            builder.Register(c => c.Resolve<Slot442MainConfig>().SwitcherConfig)
                   .AsSelf()
                   .As<IDefaultSwitcherConfig>()
                   .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot442MainConfig>().StackedReelsFeatureConfig)
                .InstancePerLifetimeScope();
        }

        private void RegisterReelEngine(ContainerBuilder builder)
        {
            // Reel and line counts are read from IGraphicsSlotParams when the helper is created.
            // They are fixed for that scope's helper even if the params change later.
            builder.Register(c => new DefaultMultiReelEngineHelper(c.Resolve<IMultiReelEngine>(),
                                                                   c.Resolve<IGraphicsSlotParams>().ReelCount,
                                                                   c.Resolve<IGraphicsSlotParams>().LineCount))
                   .As<IMultiReelEngineHelper>()
                   .InstancePerLifetimeScope();

            // SingleInstance means the lambda runs only once for the container. Every IUpdatable
            // resolve returns the engine obtained on that first call, whatever scope asks.
            builder.Register(c => c.Resolve<IMultiReelEngine>())
                   .As<IUpdatable>()
                   .SingleInstance();
            
            // The boolean is passed straight to the constructor. The component replaces
            // ReelEngineComponentBase for its consumers.
            builder.Register(c => new MultiEngineReelEngineComponent(true))
                   .As<ReelEngineComponentBase>()
                   .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442MultiEngineIconEnumeratorComponent>()
                .As<IconEnumeratorComponent>()
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Request and response side. The registrar is the IProviderRegistrar, and the route and
        /// response providers are registered as concrete types to be resolved directly.
        /// </summary>
        private void RegisterResponseProviders(ContainerBuilder builder)
        {
            builder.RegisterType<Slot442MaasProviderRegistrar>()
                .As<IProviderRegistrar>()
                .InstancePerLifetimeScope();

            // The request DTO configuration is shared by the whole container rather than recreated
            // per scope.
            builder.RegisterType<Slot442MaasRequestDtoConfiguration>()
                .As<IMaasRequestDtoConfiguration>()
                .SingleInstance();
            
            builder.RegisterType<Slot442StartGameRouteProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442StartGameResponseProvider>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442MaasSpinResponseProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442MaasSpinRouteProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442MaasFreeSpinRouteProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442MaasReSpinRouteProvider>()
                   .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442WildsReplacementProvider>()
                .InstancePerLifetimeScope();

            // The sticky icon providers are reused from another slot's namespace as concrete
            // per-scope types.
            builder.RegisterType<Slot355NewStickyIconsProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot355PreviousStickyIconsProvider>()
                .InstancePerLifetimeScope();
        }

        private void RegisterErrorHandlers(ContainerBuilder builder)
        {
            builder.RegisterType<SlotErrorHandler>()
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Only the registrar is bound here. The condition names used by the conditional workers
        /// below, such as "IsSpinAverageBetInfo", "IsRandomFeatureTriggered" and "IsExtraWin", are
        /// looked up through IConditionProvider when those workers run.
        /// </summary>
        private void RegisterConditions(ContainerBuilder builder)
        {
            builder.RegisterType<Slot442ConditionRegistrar>()
                   .As<IConditionRegistrar>()
                   .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Worker graph. Leaf workers get string names, and composites are built by lambdas that
        /// resolve those names when the composite itself is first resolved. Autofac throws then if
        /// any name has no registration.
        /// </summary>
        private void RegisterWorkers(ContainerBuilder builder)
        {
            // Named registrations in Autofac are string keys, so ForKeyed with "StartRegularSpin"
            // picks up the provider registered with Named("StartRegularSpin") further down.
            builder.RegisterType<SlotActionWorker>()
                   .Named<IWorker>("SlotStart")
                   .WithParameter(ResolvedParameter.ForKeyed<ISlotActionProvider>("StartRegularSpin"))
                   .InstancePerLifetimeScope();
            
            // The stop provider is found by the SpinType.RegularSpin key, not by its
            // "StopRegularSpin" name. Both keys point at the same registration.
            builder.RegisterType<Slot442RegularSpinStopWorker>()
                .Named<IWorker>("SlotStop")
                .WithParameter(ResolvedParameter.ForKeyed<ISlotActionProvider>(SpinType.RegularSpin))
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442CollectAndFlyGemWorker>()
                .Named<IWorker>("CollectAndFlyGemWorker")
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442ProgressionsRecoveryWorker>()
                   .Named<IWorker>("ProgressionsRecoveryWorker")
                   .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442TriggerFullReelWildsRandomFeatureWorker>()
                .Named<IWorker>("TriggerFullReelWildsRandomFeatureWorker")
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442TriggerScatteredRandomWildsRandomFeatureWorker>()
                .Named<IWorker>("TriggerScatteredRandomWildsRandomFeatureWorker")
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442TriggerLowIconReplacementRandomFeatureWorker>()
                .Named<IWorker>("TriggerLowIconReplacementRandomFeatureWorker")
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442TriggerDoublePayingSymbolsFeatureWorker>()
                .Named<IWorker>("TriggerDoublePayingSymbolsFeatureWorker")
                .InstancePerLifetimeScope();
            
            // Wraps the single stop worker in a series composite. Both MakeRequest-to-Stop
            // transitions use this composite, so workers added to it run for both.
            builder.Register(c => new CompositeSeriesWorker(
                        c.ResolveNamed<IWorker>("SlotStop")))
                .Named<IWorker>("CompositeSlotStop")
                .InstancePerLifetimeScope();
            
            // Scatter-state work, passed in this order: the free-spins popup worker; the
            // average-bet worker, gated by the "IsSpinAverageBetInfo" condition; then a FuncWorker
            // that calls ResetMeterAsync on the scope's meter controller with the run's
            // cancellation token.
            builder.Register(c => new CompositeSequenceWorker(
                c.ResolveNamed<IWorker>("Popup_TriggerFreeSpins_ShowPopup"),
                new SingleConditionalWorker(
                    c.ResolveNamed<IWorker>("ApplyAverageBetWorker"),
                    c.Resolve<IConditionProvider>(),
                    "IsSpinAverageBetInfo"),
                new FuncWorker<Slot442MeterController>(c.Resolve<Slot442MeterController>(), (controller, token) =>
                    controller.ResetMeterAsync(false, token))))
                   .Named<IWorker>("CompositeScatterWorker")
                   .InstancePerLifetimeScope();

            // Random-feature stage. It runs the gem collect-and-fly worker, moves the footer to
            // busy only when "IsRandomFeatureTriggered" holds, runs the four feature trigger
            // workers in the listed order, and moves the footer back to idle under the same
            // condition. Each conditional worker is handed the condition name and the provider, so
            // the condition is checked where that worker runs rather than once for the whole
            // stage.
            builder.Register(c => new CompositeSequenceWorker(
                c.ResolveNamed<IWorker>("CollectAndFlyGemWorker"),
                new SingleConditionalWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    c.Resolve<IConditionProvider>(),
                    "IsRandomFeatureTriggered"),
                c.ResolveNamed<IWorker>("TriggerFullReelWildsRandomFeatureWorker"),
                c.ResolveNamed<IWorker>("TriggerScatteredRandomWildsRandomFeatureWorker"),
                c.ResolveNamed<IWorker>("TriggerLowIconReplacementRandomFeatureWorker"),
                c.ResolveNamed<IWorker>("TriggerDoublePayingSymbolsFeatureWorker"),
                new SingleConditionalWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"),
                    c.Resolve<IConditionProvider>(),
                    "IsRandomFeatureTriggered")))
                .Named<IWorker>("RandomFeatureCompositeWorker")
                .InstancePerLifetimeScope();
            
            // Work for the RegularSpin-to-Idle transition: the random-feature stage, then the
            // extra-win worker when "IsExtraWin" holds, then win lines and footer update handed
            // together to a parallel composite.
            builder.Register(c => new CompositeSequenceWorker(
                    c.ResolveNamed<IWorker>("RandomFeatureCompositeWorker"),
                    new SingleConditionalWorker(
                        c.ResolveNamed<IWorker>("ExtraWin"),
                        c.Resolve<IConditionProvider>(),
                        "IsExtraWin"),
                    new CompositeParallelWorker(
                        c.ResolveNamed<IWorker>("WinLinesWorker"),
                        c.ResolveNamed<IWorker>("UpdateFooterWorker"))))
                   .Named<IWorker>("RegularSpinToIdleWorker")
                   .InstancePerLifetimeScope();

            // These two named leaves are only reachable through the parallel composite above.
            builder.RegisterType<Slot442WinLinesWorker>()
                   .Named<IWorker>("WinLinesWorker")
                   .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442UpdateFooterWorker>()
                   .Named<IWorker>("UpdateFooterWorker")
                   .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Each WorkerTransitionController registration pairs a named worker with a TransitionIndex
        /// built from a transition type and from and to state names. All of them are registered as
        /// ITransitionController, so a single-service resolve would give only the last, and all of
        /// them are available only as a collection.
        /// </summary>
        private void RegisterTransitions(ContainerBuilder builder)
        {
            // The three InitGame transitions, to Idle, FreeSpinRecovery and RespinsRecovery, all
            // run the same progressions recovery worker.
            builder.RegisterType<WorkerTransitionController>()
                   .WithParameter(ResolvedParameter.ForNamed<IWorker>("ProgressionsRecoveryWorker"))
                   .WithParameter(TypedParameter.From(TransitionIndex.FromType<InitToIdle<SpinResponse>>("InitGame", "Idle")))
                   .As<ITransitionController>()
                   .InstancePerLifetimeScope();
            
            builder.RegisterType<WorkerTransitionController>()
                   .WithParameter(ResolvedParameter.ForNamed<IWorker>("ProgressionsRecoveryWorker"))
                   .WithParameter(TypedParameter.From(TransitionIndex.FromType<InitToFreeSpinRecovery<SpinResponse>>("InitGame", "FreeSpinRecovery")))
                   .As<ITransitionController>()
                   .InstancePerLifetimeScope();
            
            builder.RegisterType<WorkerTransitionController>()
                   .WithParameter(ResolvedParameter.ForNamed<IWorker>("ProgressionsRecoveryWorker"))
                   .WithParameter(TypedParameter.From(TransitionIndex.FromType<InitToRespinsRecovery<SpinResponse>>("InitGame", "RespinsRecovery")))
                   .As<ITransitionController>()
                   .InstancePerLifetimeScope();
            
            builder.RegisterType<WorkerTransitionController>()
                   .WithParameter(ResolvedParameter.ForNamed<IWorker>("SlotStart"))
                   .WithParameter(TypedParameter.From(TransitionIndex.FromType<IdleToMakeRequest>("Idle", "MakeRequest")))
                   .As<ITransitionController>()
                   .InstancePerLifetimeScope();
            
            // This transition and the next share the "MakeRequest" to "Stop" state names and the
            // same worker. Only the transition type given to FromType tells them apart.
            builder.RegisterType<WorkerTransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeSlotStop"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopRegularSpin<SpinResponse>>("MakeRequest", "Stop")))
                .As<ITransitionController>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<WorkerTransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeSlotStop"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopBeginRespins<SpinResponse>>("MakeRequest", "Stop")))
                .As<ITransitionController>()
                .InstancePerLifetimeScope();
            
            // Uses the RegularSpinToIdleWorker composite, so any change to that graph affects
            // every regular spin that returns to Idle.
            builder.RegisterType<WorkerTransitionController>()
                   .WithParameter(ResolvedParameter.ForNamed<IWorker>("RegularSpinToIdleWorker"))
                   .WithParameter(TypedParameter.From(TransitionIndex.FromType<RegularSpinToIdle<SpinResponse>>("RegularSpin", "Idle")))
                   .As<ITransitionController>()
                   .InstancePerLifetimeScope();

            // A state controller rather than a transition controller. It binds the scatter
            // composite worker to the state named "Scatter".
            builder.RegisterType<WorkerStateMachineController>()
                   .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeScatterWorker"))
                   .WithParameter(TypedParameter.From<string>("Scatter"))
                   .As<IStateMachineStateController>()
                   .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Spin action providers. Each gets the "RegularSounds" sound model in place of the default
        /// IReelSoundModel.
        /// </summary>
        private void RegisterActionProviders(ContainerBuilder builder)
        {
            builder.RegisterType<Slot442StartRegularSpinActionProvider>()
                   .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                   .Named<ISlotActionProvider>("StartRegularSpin")
                   .InstancePerLifetimeScope();
            
            // No lifetime is given, so Autofac creates a new stop provider on every resolve,
            // including each one made for the SlotStop worker.
            builder.RegisterType<Slot442StopRegularSpinActionProvider>()
                   .Named<ISlotActionProvider>("StopRegularSpin")
                   .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                   .Keyed<ISlotActionProvider>(SpinType.RegularSpin);

            // Exposed both as its own type and as the win-line action provider interface. Within a
            // scope both resolve the same instance.
            builder.RegisterType<Slot442RegularWinLineActionProvider>()
                   .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                   .AsSelf()
                   .As<ISlotActionProvider<WinLineActionType>>()
                   .InstancePerLifetimeScope();
        }

        private void RegisterFooter(ContainerBuilder builder)
        {
            // The shared footer type is closed over this slot's footer text type, and consumers of
            // FooterComponent receive that combination.
            builder.RegisterType<Slot417DefaultFooterWithGameStateMachineWithText<Slot442DefaultFooterWithTotalWinWithoutLinesWithText>>()
                   .As<FooterComponent>()
                   .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442TotalWinAnimationComponentNew>()
                .As<TotalWinAnimationComponentNew>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442FooterEventSenderComponent>()
                   .As<FooterEventSenderComponent>()
                   .InstancePerLifetimeScope();
        }

        /// <summary>
        /// The component is given the state listener and three reel spin sound names, in this
        /// order.
        /// </summary>
        private void RegisterSounds(ContainerBuilder builder)
        {
            builder.Register(c => new AutoSpinsFreeSpinsSoundComponent(c.Resolve<SlotStateListenerComponent>(), "reels_spin_2", "reels_spin_1", "reels_spin_3"))
                   .InstancePerLifetimeScope();
        }

        /// <summary>
        /// The plain MaaS requestor is registered only as itself. The decorator is the one exposed
        /// as ISpinRequestor&lt;SpinResponse&gt;, so every spin request made through the interface
        /// goes through the multi-engine decorator first.
        /// </summary>
        private void RegisterSpinRequestor(ContainerBuilder builder)
        {
            builder.RegisterType<MaasSpinRequestor>()
                   .InstancePerLifetimeScope();

            builder.Register(c => new MultiEngineDecoratorSpinRequestor(
                                   c.Resolve<MaasSpinRequestor>(),
                                   c.Resolve<IMultiEngineResponseHolder>(),
                                   c.Resolve<IMultiEngineReelMapping>(),
                                   c.Resolve<IMultiReelEngine>(),
                                   c.Resolve<IMultiEngineSlotParams>(),
                                   c.Resolve<IResponseProvider<SpinResponse>>()))
                   .As<ISpinRequestor<SpinResponse>>()
                   .InstancePerLifetimeScope();
        }
       
        private void RegisterCashIcons(ContainerBuilder builder)
        {
            // No As and no lifetime, so each resolve of the concrete type builds a new component.
            // Union puts credit icons first, then any upgrade icons not already in the list, with
            // duplicates removed.
            builder.Register(c => new Slot442CashIconsComponent(
                    c.Resolve<ICashIconsController>(),
                    c.Resolve<Slot442MainConfig>().Icons.CreditIcons.Union(c.Resolve<Slot442MainConfig>().Icons.UpgradeIcons).ToList(),
                    c.Resolve<IResponseProvider<Slot442MaasSpinModel>>(),
                    c.Resolve<Slot442MainConfig>()));

            // The cash icons controller is per scope, so every cash icons component created in a
            // scope shares the one controller.
            builder.RegisterType<Slot442CashIconsController>()
                .As<ICashIconsController>()
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// The feature controllers for sticky tall wilds, scattered random wilds, low icon
        /// replacement and double paying symbols are per-scope concrete types. The trigger workers
        /// and other consumers resolve them directly.
        /// </summary>
        private void RegisterStickyTallWild(ContainerBuilder builder)
        {
            builder.RegisterType<Slot442StickyTallWildController>()
                .InstancePerLifetimeScope();
        }

        private void RegisterScatteredRandomWilds(ContainerBuilder builder)
        {
            builder.RegisterType<Slot442ScatteredRandomWildsController>()
                .InstancePerLifetimeScope();
        }
        
        private void RegisterLowIconReplacement(ContainerBuilder builder)
        {
            builder.RegisterType<Slot442LowIconReplacementFeatureController>()
                .InstancePerLifetimeScope();
        }
        
        private void RegisterDoublePayingSymbol(ContainerBuilder builder)
        {
            builder.RegisterType<Slot442DoublePayingSymbolsFeatureController>()
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// The bowl and meter controllers and their data providers are per scope. The meter
        /// controller captured by the scatter composite is therefore the same one resolved here.
        /// </summary>
        private void RegisterMilestones(ContainerBuilder builder)
        {
            builder.RegisterType<Slot442BowlController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442BowlDataProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442MeterController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot442MeterDataProvider>()
                .InstancePerLifetimeScope();
        }
    }
}
