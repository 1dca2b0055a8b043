/*
 * Registers the Slot451 game in Autofac, layered on the shared multi-engine registrations: Load
 * runs the base registrations, then adds feature modules and game components, then calls the
 * private helpers. Slot451MainConfig is loaded once per lifetime scope for the current slot id,
 * and its sub-configs are exposed as their own services for the components, workers and providers
 * below. Action providers are injected into workers by name or key. Workers are combined into
 * series or parallel composites, and those composites are attached to named state-machine
 * transitions. Spin requests go through a multi-engine decorator that wraps the Maas requestor.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Maas.Common;
using ZALVETIA.Machines.Shared.Maas.Modules;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.AsyncCommunication.Components;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Shared.Slot.BuyBonus.Module;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Shared.Slot.Config;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.MinimalSlotGame.Extras;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.IconModel;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ZALVETIA.Machines.Shared.Slot.TopTapesReplacer;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.Comparer;
using ZALVETIA.Machines.Slot.Slot.Slot451.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot451.Components;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot451.Features.Respins.Background;
using ZALVETIA.Machines.Slot.Slot.Slot451.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.Module.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers.MiniGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot451.Workers;
using Evtero;
using Evtero.Scene.V3;
using System.Collections.Generic;
using Logger = XLog.Logger;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.Anticipation;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    /// <summary>
    /// Extends the multi-engine builder module. Every registration here is added after the base
    /// ones, so under Autofac's last-registration-wins rule it takes precedence for a single
    /// resolve of the same service.
    /// </summary>
    public class Slot451MaasBuilderModule : MultiEngineComponentsBuilderModule
    {
        /// <summary>
        /// Registration order matters. Modules and direct registrations are applied in the order
        /// they are made, so services registered directly further down override earlier module
        /// defaults for the same service.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Runs first so the shared multi-engine registrations exist before Slot451 adds or
            // overrides services.
            base.Load(builder);
            
            builder.RegisterModule<MaasCommonSlotBuilderModule>();
            builder.RegisterModule<Slot451MaasModule>();
            builder.RegisterModule<PaytableModule>();
            builder.RegisterModule<Slot451FakeReelsModule>();
            builder.RegisterModule<Slot451StateMachineModule>();
            // Each free-spins colour combination has its own module, and all seven are registered
            // side by side.
            builder.RegisterModule<Slot451BlueFreeSpinsModule>();
            builder.RegisterModule<Slot451BlueRedFreeSpinsModule>();
            builder.RegisterModule<Slot451BlueRedYellowFreeSpinsModule>();
            builder.RegisterModule<Slot451BlueYellowFreeSpinsModule>();
            builder.RegisterModule<Slot451YellowFreeSpinsModule>();
            builder.RegisterModule<Slot451YellowRedFreeSpinsModule>();
            builder.RegisterModule<Slot451RedFreeSpinsModule>();
            builder.RegisterModule<Slot451ReSpinsModule>();
            // This is the only module passed as an instance rather than a type argument. Autofac
            // treats both forms the same.
            builder.RegisterModule(new Slot451JackpotModule());
            builder.RegisterModule<Slot451FastSpinMaasModule>();
            builder.RegisterModule<Slot451LandingModule>();
            builder.RegisterModule<Slot451WheelModule>();
            builder.RegisterModule<Slot451AnticipationModule>();
            builder.RegisterModule<DefaultBuyBonusConfigurationModule>();
            builder.RegisterModule<Slot451BowlModule>();
            builder.RegisterModule<Slot451ScatModule>();
            builder.RegisterModule<Slot451MiniGameModule>();
            // ExternallyOwned means the lifetime scope will not dispose this controller when the
            // scope ends. Whatever resolves it is responsible for cleanup.
            builder.RegisterType<DynamicPaytablePopupWithCloseSoundController<DynamicPaytablePopupWithArrowSounds>>().As<PaytablePopupController>().ExternallyOwned();
            
            builder.RegisterType<Slot451BackgroundController>().InstancePerLifetimeScope();
            
            builder.RegisterType<RunnerComponentsLauncherComponent>().InstancePerLifetimeScope();
            builder.RegisterType<UpdateComponent>().InstancePerLifetimeScope();
            // Exposed only under the base SlotCenteringComponent type, so consumers asking for the
            // base get this layout variant.
            builder.RegisterType<SlotCenteringComponentLayout>().As<SlotCenteringComponent>().InstancePerLifetimeScope();
            // Replaces the default icon model component with the multi-engine variant that does
            // not recreate models.
            builder.RegisterType<MultiEngineRightIconModelWithoutRecreationComponent>().As<DefaultIconModelComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451CustomBackgroundComponent>().InstancePerLifetimeScope();
            builder.RegisterType<LevelExperienceComponent>().InstancePerLifetimeScope();            
            
            // Built by lambda because it needs two named action providers. "StopRegularSpin" is
            // registered in RegisterActionProviders, and "DoubleFsStopAction" must be registered
            // somewhere in the container, or resolving ScatterAnimationComponent fails.
            builder.Register(c => new Slot451MultiEngineScatterAnimationComponent(c.ResolveNamed<ISlotActionProvider>("StopRegularSpin"),
                c.ResolveNamed<ISlotActionProvider>("DoubleFsStopAction"),
                c.Resolve<IConditionProvider>(), 
                c.Resolve<IResponseProvider<SpinResponse>>(),
                c.Resolve<IList<ILandingAnimator>>())).As<ScatterAnimationComponent>().InstancePerLifetimeScope();

            // The ResolvedParameter injects the sound model named "FreeSpinsSounds" for the
            // IReelSoundModel constructor argument, while other dependencies resolve normally.
            builder.RegisterType<Slot451MultiEngineFreeSpinAnimationComponent>().As<FreeSpinAnimationComponent>().WithParameter(
                ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds")).InstancePerLifetimeScope();
            
            builder.RegisterType<MultiModeSwitcherInitComponent>().InstancePerLifetimeScope();
            // One registration for three services, so within a scope the concrete type and both
            // abstractions return the same switcher instance.
            builder.RegisterType<DefaultMultiModeSlotSwitcher>().AsSelf().As<MultiModeSlotSwitcherBase>().As<IMultiModeSlotSwitcher>().InstancePerLifetimeScope();
            
            // These helpers only add registrations. Their order affects only which registration
            // wins when two of them target the same service.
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
            RegisterCashIcons(builder);
            RegisterIconOrdering(builder);
        }

        /// <summary>
        /// Config registrations. Every sub-config here is read from the one Slot451MainConfig
        /// instance of the current scope.
        /// </summary>
        private void RegisterConfiguration(ContainerBuilder builder)
        {
            builder.RegisterType<DefaultParamsConfig>().InstancePerLifetimeScope();
            // Loads the game's custom config for the slot id held in ICurrentSlotIdStorage at
            // first resolve in the scope. Later resolves in the same scope reuse that instance,
            // even if the stored id changes.
            builder.Register(c =>
                    c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot451MainConfig>(c
                        .Resolve<ICurrentSlotIdStorage>().CurrentSlotId)).InstancePerLifetimeScope();
            // OnActivated runs PostConstruction after Autofac has built the params object and
            // before it is handed to any consumer, so consumers always see it post-constructed.
            builder.RegisterType<Slot451SlotParams>().As<IGraphicsSlotParams>().InstancePerLifetimeScope()
                .OnActivated(h => { h.Instance.PostConstruction(); });
            // Each lambda returns a property of the main config and registers it under the
            // property's type. A null property would make the lambda return null, which Autofac
            // rejects at resolve time.
            builder.Register(o => o.Resolve<Slot451MainConfig>().Icons).InstancePerLifetimeScope();
            builder.Register(o => o.Resolve<Slot451MainConfig>().BowlConfiguration).InstancePerLifetimeScope();
            builder.Register(o => o.Resolve<Slot451MainConfig>().AnticipationConfig).InstancePerLifetimeScope();
            // Reads a nested property. A null AnticipationConfig makes both this resolve and the
            // next one fail.
            builder.Register(o => o.Resolve<Slot451MainConfig>().AnticipationConfig.AnticipationCalculatorConfig)
                .InstancePerLifetimeScope();
            builder.Register(o => o.Resolve<Slot451MainConfig>().AnticipationConfig.AnticipationConfiguration)
                .As<IAnticipationConfig>().InstancePerLifetimeScope();
            // Registered once under three services, so the switcher config, IDefaultSwitcherConfig
            // and ISlotSwitcherEngineConfig are the same object within a scope.
            builder.Register(o => o.Resolve<Slot451MainConfig>().SwitcherConfig).AsSelf()
                .As<IDefaultSwitcherConfig>().As<ISlotSwitcherEngineConfig>().InstancePerLifetimeScope();
            // The jackpots config also serves as the IJackpotPopupTypeMapping implementation.
            builder.Register(o => o.Resolve<Slot451MainConfig>().JackpotsConfig).AsSelf()
                .As<IJackpotPopupTypeMapping>().InstancePerLifetimeScope();
            builder.Register(o => o.Resolve<Slot451MainConfig>().ScatterConfig).InstancePerLifetimeScope();
            builder.Register(o => o.Resolve<Slot451MainConfig>().ParamsConfig).InstancePerLifetimeScope();
            builder.Register(o => o.Resolve<Slot451MainConfig>().FreeSpinsConfig).InstancePerLifetimeScope();
            builder.Register(o => o.Resolve<Slot451MainConfig>().ReelStopConfig).InstancePerLifetimeScope();
        }


        /// <summary>
        /// The reel engine comes from the multi-engine container setup. This method only exposes it
        /// as IUpdatable and adds the engine component.
        /// </summary>
        private void RegisterReelEngine(ContainerBuilder builder)
        {
            // SingleInstance caches the first resolved engine for the container's whole life as
            // the IUpdatable, independent of lifetime scopes.
            builder.Register(c => c.Resolve<IMultiReelEngine>()).As<IUpdatable>().SingleInstance();
            // The component is created by lambda with a fixed constructor argument of true and
            // exposed as ReelEngineComponentBase.
            builder.Register(c => new MultiEngineReelEngineComponent(true)).As<ReelEngineComponentBase>()
                .InstancePerLifetimeScope();
        }
        
        /// <summary>
        /// The provider registrar is the IProviderRegistrar for the scope. The route, response and
        /// milestone providers below are registered as their concrete types only.
        /// </summary>
        private void RegisterResponseProviders(ContainerBuilder builder)
        {
            builder.RegisterType<Slot451MaasProviderRegistrar>().As<IProviderRegistrar>()
                .InstancePerLifetimeScope();

            // SingleInstance, unlike the per-scope providers around it, so one DTO configuration
            // is shared by every scope.
            builder.RegisterType<Slot451MaasRequestDtoConfiguration>().As<IMaasRequestDtoConfiguration>().SingleInstance();

            builder.RegisterType<Slot451StartGameRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451StartGameResponseProvider>().InstancePerLifetimeScope();

            builder.RegisterType<Slot451MaasSpinResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451MaasSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451MaasFreeSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451MaasReSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451WheelConfigurationProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot451MiniGameRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<MilestoneStateProvider>().InstancePerLifetimeScope();
            builder.RegisterType<MilestoneUpdateProvider>().InstancePerLifetimeScope();
            builder.RegisterType<MilestoneConfigurationProvider>().InstancePerLifetimeScope();
        }

        /// <summary>
        /// The scatter icon list comes from whatever is registered for Slot451ScatterConfig. ToList
        /// gives the draw-order component its own list rather than the config's sequence.
        /// </summary>
        private void RegisterIconOrdering(ContainerBuilder builder)
        {
            builder.Register(c => new Slot355MultiEngineScatterDrawOrderComponent(c.Resolve<Slot451ScatterConfig>().ScatIcons.ToList()))
                .InstancePerLifetimeScope();
        }

        private void RegisterErrorHandlers(ContainerBuilder builder)
        {
            builder.RegisterType<SlotErrorHandler>().InstancePerLifetimeScope();
        }

        private void RegisterConditions(ContainerBuilder builder)
        {
            builder.RegisterType<Slot451ConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();
        }

        /// <summary>
        /// Workers are registered by name, and composites resolve their children by those names.
        /// Every name used must be registered in the container, or resolving the composite fails.
        /// </summary>
        private void RegisterWorkers(ContainerBuilder builder)
        {
            // ForKeyed with the string "StartRegularSpin" matches the provider registered with
            // Named("StartRegularSpin"), because Autofac stores names as string keys.
            builder.RegisterType<SlotActionWorker>().Named<IWorker>("SlotStart").WithParameter(
                ResolvedParameter.ForKeyed<ISlotActionProvider>("StartRegularSpin")
            ).InstancePerLifetimeScope();

            // Gets the stop provider through its SpinType.Regular key. That is the same
            // registration named "StopRegularSpin".
            builder.RegisterType<Slot451RegularSpinStopWorker>().Named<IWorker>("SlotStop").WithParameter(
                ResolvedParameter.ForKeyed<ISlotActionProvider>(SpinType.Regular)
            ).InstancePerLifetimeScope();

            // The replacer works with the regular icon set from the main config. This worker runs
            // on both InitGame transitions below.
            builder.Register(c =>
                    new MultiEngineTopTapesReplacerWorker(c.Resolve<IMultiEngineTopTapesReplacer>(),
                        c.Resolve<Slot451MainConfig>().Icons.RegularIcons))
                .Named<IWorker>("MultiEngineTopTapesReplacerWorker").InstancePerLifetimeScope();


            // A series composite holding only the stop worker. It exists so the two
            // MakeRequest-to-Stop transitions share one named composite.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("SlotStop")))
                .Named<IWorker>("CompositeSlotStop").InstancePerLifetimeScope();

            // Runs in this order: footer to busy-stop, footer update, win lines, extra win,
            // scatter animation, footer back to idle-spin, then the free-spins popup. The
            // extra-win step is wrapped in SingleConditionalWorker, so it runs only when the
            // condition "IsExtraWin" holds.
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                c.ResolveNamed<IWorker>("UpdateFooterWorker"), c.ResolveNamed<IWorker>("WinLinesWorker"),
                new SingleConditionalWorker(c.ResolveNamed<IWorker>("ExtraWin"), c.Resolve<IConditionProvider>(),
                    "IsExtraWin"),
                c.ResolveNamed<IWorker>("ScatterAnimationWorker"),
                c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"),
                c.ResolveNamed<IWorker>("Popup_TriggerFreeSpins_ShowPopup"))).Named<IWorker>("CompositeScatterWorker")
                .InstancePerLifetimeScope();

            // Parallel rather than series, so the fly action, win lines and footer update start
            // together when a regular spin returns to idle.
            builder.Register(c => new CompositeParallelWorker(c.ResolveNamed<IWorker>("FlyActionWorker"),
                c.ResolveNamed<IWorker>("WinLinesWorker"), c.ResolveNamed<IWorker>("UpdateFooterWorker"))).Named<IWorker>("RegularSpinToIdleWorker")
                .InstancePerLifetimeScope();

            // These three named workers are reused by both composites above. The scatter animation
            // worker gets the "RegularSounds" model.
            builder.RegisterType<Slot451WinLinesWorker>().Named<IWorker>("WinLinesWorker").InstancePerLifetimeScope();
            builder.RegisterType<Slot451UpdateFooterWorker>().Named<IWorker>("UpdateFooterWorker")
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot451ScatterAnimationWorker>().Named<IWorker>("ScatterAnimationWorker")
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds")).InstancePerLifetimeScope();
        }

        /// <summary>
        /// Each WorkerTransitionController registration is a separate ITransitionController bound
        /// to one worker and one TransitionIndex, built from a transition type plus its source and
        /// target state names.
        /// </summary>
        private void RegisterTransitions(ContainerBuilder builder)
        {
            // InitGame to Idle runs the top-tapes replacer, so the reels get their tapes before
            // the first idle.
            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("MultiEngineTopTapesReplacerWorker"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<InitToIdle<SpinResponse>>("InitGame", "Idle"))).InstancePerLifetimeScope();
            
            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("SlotStart"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<IdleToMakeRequest>("Idle", "MakeRequest"))).InstancePerLifetimeScope();
            
            // Recovering into free spins from InitGame runs the same replacer worker as the normal
            // InitGame to Idle path.
            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("MultiEngineTopTapesReplacerWorker"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<InitToFreeSpinRecovery<SpinResponse>>("InitGame", "FreeSpinRecovery"))).InstancePerLifetimeScope();

            // This and the next registration share the MakeRequest and Stop state names but use
            // different transition types: a plain regular stop and a stop that begins respins.
            // Both run CompositeSlotStop.
            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeSlotStop"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopRegularSpin<SpinResponse>>("MakeRequest", "Stop"))).InstancePerLifetimeScope();
            
            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeSlotStop"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopBeginRespins<SpinResponse>>("MakeRequest", "Stop"))).InstancePerLifetimeScope();
            
            // Uses the parallel composite, so fly, win-line and footer work overlap when returning
            // to Idle.
            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("RegularSpinToIdleWorker"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<RegularSpinToIdle<SpinResponse>>("RegularSpin", "Idle"))).InstancePerLifetimeScope();

            // Binds a worker to the state named "Scatter" itself rather than to a transition. The
            // series scatter composite runs there.
            builder
                .RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeScatterWorker"))
                .WithParameter(TypedParameter.From<string>("Scatter")).InstancePerLifetimeScope();
        }
        
        /// <summary>
        /// Action providers are registered under names or keys that the workers and components
        /// above look up.
        /// </summary>
        private void RegisterActionProviders(ContainerBuilder builder)
        {
            builder.RegisterType<Slot451StartRegularSpinActionProvider>().Named<ISlotActionProvider>("StartRegularSpin")
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds")).InstancePerLifetimeScope();

            // One registration under three lookups: the name "StopRegularSpin" used by the scatter
            // animation component, the key SpinType.Regular used by the SlotStop worker, and
            // SpinType.Default.
            builder.RegisterType<Slot451StopRegularSpinActionProvider>().Named<ISlotActionProvider>("StopRegularSpin")
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds")).Keyed<ISlotActionProvider>(SpinType.Regular)
                // The single slot's free spins stop on the same one engine.
                .Keyed<ISlotActionProvider>(SpinType.Default);
            
            // Both win-line providers are registered as ISlotActionProvider<WinLineActionType>,
            // and the later one (regular spin) is the default for a single resolve. The free-spins
            // provider takes "FreeSpinsSounds" and the regular one takes "RegularSounds".
            builder.RegisterType<Slot451FreeSpinsWinLineActionProvider>().AsSelf().As<ISlotActionProvider<WinLineActionType>>()
                .Keyed<ISlotActionProvider<WinLineActionType>>("SingleSlot") // the single slot's free spins' lines
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();
            
            // AsSelf lets code resolve this concrete regular-spin provider directly, without the
            // interface ordering rule.
            builder.RegisterType<Slot451RegularSpinWinLineActionProvider>().AsSelf().As<ISlotActionProvider<WinLineActionType>>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                .InstancePerLifetimeScope();
        }
        
        /// <summary>
        /// The footer registrations replace the shared footer services with Slot451 variants.
        /// </summary>
        private void RegisterFooter(ContainerBuilder builder)
        {
            // One controller instance serves four footer services within a scope. TypedParameter
            // binds this text to the constructor's string argument.
            builder.RegisterType<FooterWinAmountNoZeroValueController>().As<FooterWinAmountController>().As<IFooterWinAmountController>().As<IFooterWinAmountCalculatorController>()
                .WithParameter(new TypedParameter(typeof(string), "Good  Luck  !"))
                .InstancePerLifetimeScope();
            // The footer component is a generic Slot451 footer closed over the
            // total-win-without-lines text footer, exposed only as FooterComponent.
            builder.RegisterType<Slot451DefaultFooterWithGameStateMachineWithText<Slot451DefaultFooterWithTotalWinWithoutLinesWithText>>()
                .As<FooterComponent>().InstancePerLifetimeScope();            
            builder.RegisterType<Slot451TotalWinAnimationComponentNew>().As<TotalWinAnimationComponentNew>()
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot451FooterEventSenderComponent>().As<FooterEventSenderComponent>()
                .InstancePerLifetimeScope();
        }
        
        /// <summary>
        /// The three reel-spin sound names are passed positionally to the constructor, so their
        /// order must match its parameters.
        /// </summary>
        private void RegisterSounds(ContainerBuilder builder)
        {
            builder.Register(c => new AutoSpinsFreeSpinsSoundComponent(c.Resolve<SlotStateListenerComponent>(),
                "reels_spin_2", "reels_spin_1", "reels_spin_3")).InstancePerLifetimeScope();
        }

        /// <summary>
        /// Spin requests are layered. The inner MaasSpinRequestor is registered only as itself, so
        /// ISpinRequestor&lt;SpinResponse&gt; resolves to the decorator that wraps it.
        /// </summary>
        private void RegisterDecorators(ContainerBuilder builder)
        {
            builder.RegisterType<MaasSpinRequestor>().InstancePerLifetimeScope();
            // The decorator receives the inner requestor, the multi-engine response holder, reel
            // mapping, engine, params and the spin response provider. The final argument is a
            // fixed -1.
            builder.Register(c => new MultiEngineDecoratorSpinRequestor(c.Resolve<MaasSpinRequestor>(), 
                 c.Resolve<IMultiEngineResponseHolder>(),
                 c.Resolve<IMultiEngineReelMapping>(),
                 c.Resolve<IMultiReelEngine>(),
                 c.Resolve<IMultiEngineSlotParams>(),
                 c.Resolve<IResponseProvider<SpinResponse>>(),
                 -1)).As<ISpinRequestor<SpinResponse>>()
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// The cash icons component gets the shared ICashIconsController, a copy of the main
        /// config's respin prize icons, and the start-game response provider.
        /// </summary>
        private void RegisterCashIcons(ContainerBuilder builder)
        {
            builder.RegisterType<DefaultCashIconsController>().As<ICashIconsController>().InstancePerLifetimeScope();

            builder.Register(c => new Slot451CashIconsComponent(c.Resolve<ICashIconsController>(), 
                c.Resolve<Slot451MainConfig>().Icons.ReSpinPrizeIcons.ToList(), c.Resolve<IResponseProvider<Slot451MaasStartGameModel>>())).InstancePerLifetimeScope();
        }
        
            }
}
