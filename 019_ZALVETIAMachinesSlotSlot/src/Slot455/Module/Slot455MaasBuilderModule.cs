/*
 * Autofac module that configures the container for this slot machine. Load first runs the base
 * module's registrations and then adds a set of feature modules. It registers a few components
 * directly and then calls private helpers, one for each area: configuration, reel engine, response
 * providers, spin requestor decorator, action providers, transitions, workers, footer, sounds,
 * conditions, error handlers and icon ordering. Most services are per lifetime scope, so
 * everything resolved in one scope shares one instance. Workers are registered by name and looked
 * up by those exact names inside composite workers and transition controllers.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module
{
    using Autofac;
    using Autofac.Core;
    using ZALVETIA.Machines.Shared.BootstrapperModules;
    using ZALVETIA.Machines.Shared.Maas.Modules;
    using ZALVETIA.Machines.Shared.Maas.Request;
    using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
    using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
    using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
    using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
    using ZALVETIA.Machines.Shared.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.Slot.Slot455.ActionProviders;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Api.ApiService;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Conditions;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Background;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Providers;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Providers.FreeSpins;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Providers.Respins;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Providers.Spin;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Providers.StartGame;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Workers;
    using ZALVETIA.Machines.Slot.Actions;
    using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.EnvironmentComponents;
    using ZALVETIA.Machines.Slot.Footer;
    using ZALVETIA.Machines.Slot.MultiEngine;
    using ZALVETIA.Machines.Slot.ReelNetAPI;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Components;
    using ZALVETIA.Machines.Slot.SlotCommon;
    using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
    using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
    using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
    using ZALVETIA.Machines.Core.ReelNetAPI;
    using ZALVETIA.Machines.Shared;
    using ZALVETIA.Machines.Shared.Maas.Common;
    using ZALVETIA.Machines.Shared.Popups.Paytable;
    using ZALVETIA.Machines.Shared.Slot.FakeReels.Respins;
    using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
    using ZALVETIA.Machines.Slot;
    using ZALVETIA.Machines.Slot.Actions.Lines;
    using ZALVETIA.Machines.Slot.Slot.Slot455;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Api;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Module;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Providers.Spin;
    using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
    using Evtero.Components;
    using Evtero.Scene.V3;
    using ApiCommunication;
    using Evtero.Tools;
    using Evtero.Ext;
    using ZALVETIA.Machines.Shared.Slot.Common.Environment;
    using ZALVETIA.Machines.Shared.Slot.FakeReels;
    using ZALVETIA.Machines.Shared.Slot.Anticipation;
    using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
    using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
    using ZALVETIA.Machines.Shared.Slot.Actions.Icons;
    using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons;
    using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
    using Newtonsoft.Json;
    using XLog;
    using ZALVETIA.Machines.Core.Sounds;
    using ZALVETIA.Machines.Core.Conditions;
    using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
    using ZALVETIA.Machines.Shared.Slot;
    using ZALVETIA.Machines.Shared.Slot.Config.NRE;
    using ZALVETIA.Machines.Shared.Slot.SlotCommon;
    using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
    using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
    using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
    using ZALVETIA.Machines.Slot.SlotEventSenders;
    using ZALVETIA.Machines.Slot.Slot.Slot455.Footer;
    using ZALVETIA.Machines.Shared.Slot.MultiEngine.IconModel;
    using ZALVETIA.Machines.Shared.Slot.AsyncCommunication.Components;

    public class Slot455MaasBuilderModule : MultiEngineComponentsBuilderModule
    {
        /// <summary>
        /// Autofac calls this once when the module is registered. Lambdas and parameters are only
        /// evaluated on resolve, so a name used here may be registered later in Load or by another
        /// module.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Runs first so the registrations below come after the base module's. In Autofac the
            // last registration of a service is its default, so these win for any service both
            // register.
            base.Load(builder);

            builder.RegisterModule<MaasCommonSlotBuilderModule>();

            // The machine's API, service and routes (nothing else registers them).
            builder.RegisterModule<Slot455MaasModule>();

            builder.RegisterModule<PaytableModule>();

            builder.RegisterModule<Slot455StateMachineModule>();

            builder.RegisterModule<Slot455FreeSpinsModule>();

            builder.RegisterModule<Slot455FastSpinMaasModule>();

            builder.RegisterModule<Slot455LandingModule>();

            builder.RegisterModule<Slot455AnticipationModule>();

            builder.RegisterModule<Slot455ReSpinsModule>();

            builder.RegisterModule<Slot455FakeReelsModule>();

            // Passing an instance has the same effect as the generic form used for the other
            // modules; the module's own Load still runs against this builder.
            builder.RegisterModule(new Slot455JackpotModule());

            // No lifetime is given, so each resolve creates a new controller (instance per
            // dependency). ExternallyOwned means the container never disposes these, so whoever
            // resolves one must release it.
            builder.RegisterType<DynamicPaytablePopupWithCloseSoundController<DynamicPaytablePopupWithArrowSounds>>()
                .As<PaytablePopupController>()
                .ExternallyOwned();

            // Per lifetime scope: one background controller is shared by every consumer within a
            // scope, and a new scope gets its own.
            builder.RegisterType<Slot455BackgroundController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<RunnerComponentsLauncherComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<UpdateComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<SlotCenteringComponentLayout>()
                .As<SlotCenteringComponent>()
                .InstancePerLifetimeScope();

            // Replaces the default icon model component. Consumers asking for
            // DefaultIconModelComponent receive this multi-engine type instead.
            builder.RegisterType<MultiEngineRightIconModelWithoutRecreationComponent>()
                .As<DefaultIconModelComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<LevelExperienceComponent>()
                .InstancePerLifetimeScope();

            // The named parameter sets the constructor's IReelSoundModel to the service registered
            // under "FreeSpinsSounds", not the default IReelSoundModel. If that name is missing,
            // resolving this component fails.
            builder.RegisterType<Slot455MultiEngineScatterAnimationComponent>()
                .As<ScatterAnimationComponent>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455MultiEngineFreeSpinAnimationComponent>()
                .As<FreeSpinAnimationComponent>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();


            // The helpers only add registrations, so their order matters only where one service is
            // registered twice and the later one becomes the default.
            RegisterConfiguration(builder);
            RegisterReelEngine(builder);
            RegisterResponseProviders(builder);
            RegisterDecorators(builder);
            RegisterActionProviders(builder);
            RegisterTransitions(builder);
            RegisterWorkers(builder);
            RegisterFooter(builder);
            RegisterSounds(builder);
            RegisterConditions(builder);
            RegisterErrorHandlers(builder);
            RegisterIconOrdering(builder);
        }

        private void RegisterConfiguration(ContainerBuilder builder)
        {
            builder.RegisterType<Slot455ParamsConfig>()
                .InstancePerLifetimeScope();
            // The main config is loaded once per lifetime scope through the config manager, keyed
            // by the current slot id. The id is read at first resolve, not at build time, so it
            // must already be set when the first consumer in a scope asks for the config.
            builder.Register(c => c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot455MainConfig>(c.Resolve<ICurrentSlotIdStorage>().CurrentSlotId))
                .InstancePerLifetimeScope();
            // OnActivated runs PostConstruction after the constructor, on the first activation in
            // each scope, before consumers use the params.
            builder.RegisterType<Slot455SlotParams>()
                .As<IGraphicsSlotParams>()
                .InstancePerLifetimeScope()
                .OnActivated(h => h.Instance.PostConstruction());

            // Each config section below is registered under its own type, so consumers can depend
            // on just that section. Each lambda resolves Slot455MainConfig from the same scope, so
            // all sections come from the one loaded instance. Autofac throws a
            // DependencyResolutionException if a delegate returns null, so a missing section fails
            // when it is resolved.
            builder.Register(c => c.Resolve<Slot455MainConfig>()
                .Icons)
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot455MainConfig>()
                .AnticipationConfig)
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot455MainConfig>()
                .ReSpinsConfig)
                .InstancePerLifetimeScope();

            // Two levels down: AnticipationCalculatorConfig is reached through AnticipationConfig,
            // so both must be present in the loaded config.
            builder.Register(c => c.Resolve<Slot455MainConfig>()
                .AnticipationConfig
                .AnticipationCalculatorConfig)
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot455MainConfig>()
                .AnticipationConfig
                .AnticipationConfiguration)
                .As<IAnticipationConfig>()
                .InstancePerLifetimeScope();

            // As plus AsSelf exposes the same per-scope instance through both the interface and
            // the concrete section type.
            builder.Register(c => c.Resolve<Slot455MainConfig>()
                .SwitcherConfig)
                .As<IDefaultSwitcherConfig>()
                .AsSelf()
                .InstancePerLifetimeScope();

            // The jackpots section doubles as the jackpot popup type mapping, so that mapping is
            // data-driven from the main config.
            builder.Register(c => c.Resolve<Slot455MainConfig>()
                .JackpotsConfig)
                .As<IJackpotPopupTypeMapping>()
                .AsSelf()
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot455MainConfig>().ReSpinFakeReelsConfig)
                .As<IRespinsFakeReelsConfig>()
                .AsSelf()
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot455MainConfig>().ReelsAreaIconMovementConfig)
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot455MainConfig>().ReSpinEndFlowConfig)
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot455MainConfig>().FlyConfig)
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot455MainConfig>().StickyIconConfig)
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot455MainConfig>().ReSpinsIndicatorConfig)
                .InstancePerLifetimeScope();
        }

        private void RegisterReelEngine(ContainerBuilder builder)
        {
            builder.RegisterType<MultiEngineDefaultReelEngineComponent>()
                .InstancePerLifetimeScope();

            // SingleInstance resolves IMultiReelEngine once from the root scope and keeps it as
            // the IUpdatable for the container's lifetime, whatever scope first asks for it.
            builder.Register(c => c.Resolve<IMultiReelEngine>())
                .As<IUpdatable>()
                .SingleInstance();

            // A delegate is used so the constructor argument is fixed here. The object is exposed
            // only as ReelEngineComponentBase, not under its concrete type.
            builder.Register(c => new MultiEngineReelEngineComponent(true))
                .As<ReelEngineComponentBase>()
                .InstancePerLifetimeScope();
        }

        private void RegisterResponseProviders(ContainerBuilder builder)
        {
            // The registrar is the IProviderRegistrar that consumers receive; the route and
            // response providers below are registered under their concrete types.
            builder.RegisterType<Slot455MaasProviderRegistrar>()
                .As<IProviderRegistrar>()
                .InstancePerLifetimeScope();

            // SingleInstance, unlike the per-scope providers around it: one DTO configuration is
            // shared by all scopes.
            builder.RegisterType<Slot455MaasRequestDtoConfiguration>()
                .As<IMaasRequestDtoConfiguration>()
                .SingleInstance();

            builder.RegisterType<Slot455StartGameRouteProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455StartGameResponseProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455MaasSpinResponseProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455MaasSpinRouteProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455MaasFreeSpinRouteProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455MaasReSpinRouteProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455IconValuesConverter>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455FreeSpinsFeatureDataConverter>()
                .InstancePerLifetimeScope();
        }

        private void RegisterErrorHandlers(ContainerBuilder builder)
        {
            builder.RegisterType<SlotErrorHandler>()
                .InstancePerLifetimeScope();
        }

        private void RegisterConditions(ContainerBuilder builder)
        {
            builder.RegisterType<Slot455ConditionRegistrar>()
                .As<IConditionRegistrar>()
                .InstancePerLifetimeScope();
        }

        private void RegisterWorkers(ContainerBuilder builder)
        {
            // In Autofac, Named is keyed by a string, so ForKeyed with "StartRegularSpin" matches
            // the Named registration in RegisterActionProviders.
            builder.RegisterType<SlotActionWorker>()
                .Named<IWorker>("SlotStart")
                .WithParameter(ResolvedParameter.ForKeyed<ISlotActionProvider>("StartRegularSpin"))
                .InstancePerLifetimeScope();

            // The key here is the SpinType.RegularSpin value, not a string. It matches the Keyed
            // registration of the stop action provider; the "StopRegularSpin" name is not used
            // here.
            builder.RegisterType<Slot455RegularSpinStopWorker>()
                .Named<IWorker>("SlotStop")
                .WithParameter(ResolvedParameter.ForKeyed<ISlotActionProvider>(SpinType.RegularSpin))
                .InstancePerLifetimeScope();

            // Wraps the single stop worker in a series composite, so the Stop transitions depend
            // on "CompositeSlotStop" and more steps can be added without changing them.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("SlotStop")))
                .Named<IWorker>("CompositeSlotStop")
                .InstancePerLifetimeScope();

            // Runs in order: footer to busy-stop, footer update, win lines, extra win, scatter
            // animation, footer to idle-spin, then the free spins popup. The ExtraWin step is
            // wrapped in a conditional worker that asks the condition provider for "IsExtraWin"
            // and skips the step when it is false. WinLinesWorker and UpdateFooterWorker are per
            // scope, so this composite and RegularSpinToIdleWorker share the same two instances.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                    c.ResolveNamed<IWorker>("UpdateFooterWorker"),
                    c.ResolveNamed<IWorker>("WinLinesWorker"),
                    new SingleConditionalWorker(
                        c.ResolveNamed<IWorker>("ExtraWin"),
                        c.Resolve<IConditionProvider>(),
                        "IsExtraWin"),
                    c.ResolveNamed<IWorker>("ScatterAnimationWorker"),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"),
                    c.ResolveNamed<IWorker>("Popup_TriggerFreeSpins_ShowPopup")))
                .Named<IWorker>("CompositeScatterWorker")
                .InstancePerLifetimeScope();

            // Unlike the scatter sequence, these two run in parallel: win lines and footer update
            // start together when a regular spin returns to idle.
            builder.Register(c => new CompositeParallelWorker(
                    c.ResolveNamed<IWorker>("WinLinesWorker"),
                    c.ResolveNamed<IWorker>("UpdateFooterWorker")))
                .Named<IWorker>("RegularSpinToIdleWorker")
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455WinLinesWorker>()
                .Named<IWorker>("WinLinesWorker")
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455UpdateFooterWorker>()
                .Named<IWorker>("UpdateFooterWorker")
                .InstancePerLifetimeScope();

            // Uses the "RegularSounds" sound model; the scatter animation component above uses
            // "FreeSpinsSounds".
            builder.RegisterType<Slot455ScatterAnimationWorker>()
                .Named<IWorker>("ScatterAnimationWorker")
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                .InstancePerLifetimeScope();
        }

        private void RegisterTransitions(ContainerBuilder builder)
        {
            // Each WorkerTransitionController pairs a worker with a TransitionIndex made from a
            // transition type and its from and to state names. All are registered as
            // ITransitionController, so resolving IEnumerable<ITransitionController> returns every
            // one of them. This one starts the spin on Idle to MakeRequest.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("SlotStart"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<IdleToMakeRequest>("Idle", "MakeRequest")))
                .InstancePerLifetimeScope();

            // This and the next registration share the MakeRequest to Stop state names and the
            // same CompositeSlotStop worker. Only the transition type differs: one for a regular
            // stop and one for stopping into respins.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeSlotStop"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopRegularSpin<SpinResponse>>("MakeRequest", "Stop")))
                .InstancePerLifetimeScope();

            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeSlotStop"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopBeginRespins<SpinResponse>>("MakeRequest", "Stop")))
                .InstancePerLifetimeScope();

            // Runs the parallel win-lines and footer worker when RegularSpin moves to Idle.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("RegularSpinToIdleWorker"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<RegularSpinToIdle<SpinResponse>>("RegularSpin", "Idle")))
                .InstancePerLifetimeScope();

            // A state controller, not a transition. TypedParameter.From("Scatter") supplies the
            // constructor parameter of type string, so the scatter composite runs while the
            // machine is in the "Scatter" state.
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeScatterWorker"))
                .WithParameter(TypedParameter.From("Scatter"))
                .InstancePerLifetimeScope();
        }

        private void RegisterActionProviders(ContainerBuilder builder)
        {
            builder.RegisterType<Slot455StartRegularSpinActionProvider>()
                .Named<ISlotActionProvider>("StartRegularSpin")
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                .InstancePerLifetimeScope();

            // Registered both keyed by SpinType.RegularSpin and named "StopRegularSpin" in one
            // registration. No lifetime is given, so each resolve creates a new instance.
            builder.RegisterType<Slot455StopRegularSpinActionProvider>()
                .Keyed<ISlotActionProvider>(SpinType.RegularSpin)
                .Named<ISlotActionProvider>("StopRegularSpin")
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"));

            // AsSelf plus the generic interface: consumers asking for either the concrete provider
            // or ISlotActionProvider<WinLineActionType> get the same per-scope instance.
            builder.RegisterType<Slot455RegularWinLineActionProvider>()
                .AsSelf()
                .As<ISlotActionProvider<WinLineActionType>>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                .InstancePerLifetimeScope();

            // The animation provider gets the IMultiReelEngine resolved from the current scope.
            builder.Register(c => new MultiEngineIconAnimationProvider(c.Resolve<IMultiReelEngine>()))
                .As<IIconAnimationProvider>()
                .InstancePerLifetimeScope();
        }

        private void RegisterFooter(ContainerBuilder builder)
        {
            // The footer's generic argument chooses the text-showing total-win footer variant
            // wrapped by the state-machine footer.
            builder.RegisterType<Slot455DefaultFooterWithGameStateMachineWithText<Slot455DefaultFooterWithTotalWinWithoutLinesWithText>>()
                .As<FooterComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455TotalWinAnimationComponentNew>()
                .As<TotalWinAnimationComponentNew>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455FooterEventSenderComponent>()
                .As<FooterEventSenderComponent>()
                .InstancePerLifetimeScope();
        }

        private void RegisterSounds(ContainerBuilder builder)
        {
            // The state listener comes from the container, and the three reel spin sound names are
            // passed to the constructor in the order shown.
            builder.Register(c =>
                    new AutoSpinsFreeSpinsSoundComponent(c.Resolve<SlotStateListenerComponent>(),
                        "reels_spin_2", "reels_spin_1", "reels_spin_3"))
                .InstancePerLifetimeScope();
        }

        private void RegisterDecorators(ContainerBuilder builder)
        {

            // Registered only under its own type, so ISpinRequestor<SpinResponse> does not resolve
            // to it directly and it is reached only through the decorator below.
            builder.RegisterType<MaasSpinRequestor>()
                .InstancePerLifetimeScope();

            // The decorator receives the MAAS requestor as its inner requestor, plus the
            // multi-engine response holder, reel mapping, reel engine, slot params and spin
            // response provider. All are resolved from the same scope, so it works on the same
            // per-scope instances as the rest of the machine.
            builder.Register(c => new MultiEngineDecoratorSpinRequestor(
                    c.Resolve<MaasSpinRequestor>(),
                    c.Resolve<IMultiEngineResponseHolder>(),
                    c.Resolve<IMultiEngineReelMapping>(),
                    c.Resolve<IMultiReelEngine>(),
                    c.Resolve<IMultiEngineSlotParams>(),
                    c.Resolve<IResponseProvider<SpinResponse>>()
                ))
                .As<ISpinRequestor<SpinResponse>>()
                .InstancePerLifetimeScope();
        }


        private void RegisterIconOrdering(ContainerBuilder builder)
        {
            // The draw-order component is given only the PriorityIconIds list from
            // Slot455IconsConfig, read once when the component is first resolved in a scope.
            builder.Register(c => new MultiEngineIconsDrawOrderComponent(c.Resolve<Slot455IconsConfig>()
                    .PriorityIconIds))
                .InstancePerLifetimeScope();
        }
    }
}
