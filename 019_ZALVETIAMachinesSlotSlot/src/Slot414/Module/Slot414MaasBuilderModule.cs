using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.BootstrapperModules;
using ZALVETIA.Machines.Shared.Maas.Common;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Modules;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.AsyncCommunication.Components;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.ErrorHandling;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.Footer.WinAmount;
using ZALVETIA.Machines.Shared.Slot.Footer.Worker;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.IconModel;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.ExtraWin;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.StateMachine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.PierreMaas;
using ZALVETIA.Machines.Slot.Slot.Slot273.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot278;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot354.StartSlot;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.ApiService;
using ZALVETIA.Machines.Slot.Slot.Slot367.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot367.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot367.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot367.Providers.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot367.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot367.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot367.Services;
using ZALVETIA.Machines.Slot.Slot.Slot409.Features.Anticipation;
using ZALVETIA.Machines.Slot.Slot.Slot414.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot414.Background;
using ZALVETIA.Machines.Slot.Slot.Slot414.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Pots.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Precog;
using ZALVETIA.Machines.Slot.Slot.Slot414.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot414.FreeSpins.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot414.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Providers;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Module
{
    /// <summary>
    /// Slot414's game module (in the style of 409's, 417's and 442's
    /// builder modules): the shared multi-engine and MAAS registrations, its free spins', re-spins' and jackpot modules,
    /// its configs and params, machine 367's routes (API, service, answers' models and converters) that its parts read,
    /// its conditions, spin requestor, action providers, workers, footer, icons' replacers, anticipation and what its
    /// builder's components take.
    /// </summary>
    public class Slot414MaasBuilderModule : MultiEngineComponentsBuilderModule
    {
        /// <summary>The social jackpot's name, as the builder adds its component and the re-spins' and jackpot modules name it.</summary>
        protected virtual string SocialJackpot => "Slot414MegaJackpot";

        protected override void Load(ContainerBuilder builder)
        {
            // The shared registrations come first, so that this module's own win where both register a service.
            base.Load(builder);

            builder.RegisterModule<MaasCommonSlotBuilderModule>();
            builder.RegisterModule<PaytableModule>();
            builder.RegisterModule<StartSlotPopupModule>();
            builder.RegisterModule<Slot414FreeSpinsModule>();
            // The re-spins' counter's controller; the re-spins' module, loaded after it, gives its config.
            builder.RegisterModule<CustomReSpinsIndicatorModule>();
            builder.RegisterModule(new Slot414ReSpinsModule(SocialJackpot));
            builder.RegisterModule(new Slot414JackpotModule(SocialJackpot));

            builder.RegisterType<DynamicPaytablePopupWithCloseSoundController<DynamicPaytablePopupWithArrowSounds>>()
                .As<PaytablePopupController>()
                .ExternallyOwned();
            builder.RegisterType<Slot354ShowStartSlotPopupController>().As<ShowStartSlotPopupController>().ExternallyOwned();
            builder.RegisterType<Slot278StartSlotPopupValidator>().As<IStartSlotPopupValidator>().InstancePerLifetimeScope();

            // The state machine's free spins' recovery and resume, and the re-spins' states its re-spins' workers lead through.
            builder.RegisterType<PierreMaassFsRecoveryBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<EndOfFreeSpinsResumeStateMachineBehavior>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<ScatterResumeStateMachineBehavior>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            builder.RegisterType<ReSpinGameStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();
            // The extra win's state, from which its re-spins' module begins re-spins too (as 442's state machine module gives it).
            builder.RegisterType<ReSpinExtraWinStateMachineBehavior<SpinResponse>>().As<IStateMachineBehavior>().InstancePerLifetimeScope();

            RegisterConfiguration(builder);
            RegisterReelEngine(builder);
            RegisterResponseProviders(builder);
            RegisterSpinRequestor(builder);
            RegisterActionProviders(builder);
            RegisterWorkers(builder);
            RegisterFooter(builder);
            RegisterIcons(builder);
            RegisterAnticipation(builder);
            RegisterComponents(builder);

            builder.RegisterType<Slots.Common.Controllers.ControllerFactory>().As<Slots.Common.Controllers.IControllerFactory>().InstancePerLifetimeScope();
            builder.RegisterType<RunnerComponentsLauncherComponent>().InstancePerLifetimeScope();
            builder.RegisterType<UpdateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<SlotCenteringComponentLayout>().As<SlotCenteringComponent>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineRightIconModelWithoutRecreationComponent>().As<DefaultIconModelComponent>().InstancePerLifetimeScope();
            builder.RegisterType<LevelExperienceComponent>().InstancePerLifetimeScope();
            builder.RegisterType<SlotErrorHandler>().InstancePerLifetimeScope();
        }

        /// <summary>The machine's config, read by sections; its parts take the sections themselves.</summary>
        private void RegisterConfiguration(ContainerBuilder builder)
        {
            builder.Register(c => c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot414MainConfig>(c.Resolve<ICurrentSlotIdStorage>().CurrentSlotId))
                .InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot414MainConfig>().Icons).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot414MainConfig>().ParamsConfig).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot414MainConfig>().ProgressionConfig).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot414MainConfig>().GeneralConfig).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot414MainConfig>().ExtendedConfig).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot414MainConfig>().PrecogConfig).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot414MainConfig>().StickyConfig).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot414MainConfig>().SwitcherConfig)
                .AsSelf()
                .As<IDefaultSwitcherConfig>()
                .InstancePerLifetimeScope();

            // OnActivating: the params are built before anyone resolving them in the same resolve reads them.
            builder.RegisterType<Slot414SlotParams>()
                .As<IGraphicsSlotParams>()
                .InstancePerLifetimeScope()
                .OnActivating(h => h.Instance.PostConstruction());

            builder.RegisterType<Slot414ConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();
        }

        /// <summary>The engines' icons and the reels game's spin over the engines of the view's parts (the lead's decision).</summary>
        private void RegisterReelEngine(ContainerBuilder builder)
        {
            builder.Register(c => c.Resolve<IMultiReelEngine>())
                .As<IUpdatable>()
                .SingleInstance();
            builder.RegisterType<Slot414IconEnumeratorComponent>().As<IconEnumeratorComponent>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineActionPlanBuilderComponent>().As<BaseActionPlanBuilderComponent>().InstancePerLifetimeScope();
            // The re-spins' icons' movement reads and sets the cells through the rhombus reel engine (its plain grid here).
            builder.RegisterType<RhombusReelEngineDecoratorComponent>().As<IRhombusReelEngine>().InstancePerLifetimeScope();
        }

        /// <summary>Machine 367's routes, whose answers 414's parts read, and their models' stores.</summary>
        private void RegisterResponseProviders(ContainerBuilder builder)
        {
            builder.RegisterType<Slot367MaasApi>().As<ISlot367MaasApi>().ExternallyOwned();
            builder.RegisterType<Slot367Service>().As<ISlot367Service>().ExternallyOwned();
            builder.RegisterType<Slot367MaasRequestConfiguration>()
                .As<ZALVETIA.Machines.Shared.Maas.Request.Configuration.IMaasRequestRouteConfiguration>().SingleInstance();
            builder.RegisterType<Slot367MaasRequestDtoConfiguration>()
                .As<ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration.IMaasRequestDtoConfiguration>().SingleInstance();

            builder.RegisterType<WritableResponseProvider<Slot367MaasStartGameModel>>()
                .As<IResponseProvider<Slot367MaasStartGameModel>>()
                .As<IResponseProvider<IStartGameRoutResponse>>()
                .As<IWritableResponseProvider<Slot367MaasStartGameModel>>()
                .As<IResponseProvider<ICommunalJackpotBonusProvider>>()
                .SingleInstance();
            builder.RegisterType<WritableResponseProvider<Slot367MaasSpinModel>>()
                .As<IResponseProvider<Slot367MaasSpinModel>>()
                .As<IResponseProvider<IBaseMaasResponse>>()
                .As<IWritableResponseProvider<Slot367MaasSpinModel>>()
                .SingleInstance();

            builder.RegisterType<Slot367MaasProviderRegistrar>().As<IProviderRegistrar>().InstancePerLifetimeScope();
            builder.RegisterType<Slot367StartGameRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot367StartGameResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot367MaasSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot367MaasSpinResponseProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus.SocialJackpotBonusProvider>()
                .AsSelf()
                .As<Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus.ISocialJackpotBonusConvertor>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot414CollectIconsProvider>().As<ISlot414CollectIconsProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot414BoostUpgradesProvider>().As<Slot367BoostUpgradesProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot367BoostIconsProvider>().As<ISlot367BoostIconsProvider>().InstancePerLifetimeScope();
        }

        /// <summary>The MAAS requestor's answer is split over the machine's engines by its reel mappings.</summary>
        private void RegisterSpinRequestor(ContainerBuilder builder)
        {
            builder.RegisterType<MaasSpinRequestor>().InstancePerLifetimeScope();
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

        private void RegisterActionProviders(ContainerBuilder builder)
        {
            builder.RegisterType<Slot414RegularStopActionProvider>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                .Named<ISlotActionProvider>(ActionProviders.RegularStopActionProvider)
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot414RegularSpinNoWinLineActionProvider>()
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("RegularSounds"))
                .AsSelf()
                .As<ISlotActionProvider<WinLineActionType>>()
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot414PrecogController>().InstancePerLifetimeScope();
            builder.RegisterType<BetManagerProvider>().As<IBetManagerProvider>().InstancePerLifetimeScope();
        }

        /// <summary>The machine's workers under the names its worker names give them.</summary>
        private void RegisterWorkers(ContainerBuilder builder)
        {
            builder.RegisterType<Slot414BeginFreeSpinsWorker>().Named<IWorker>(Workers.BeginFreeSpinsWorker).InstancePerLifetimeScope();
            builder.RegisterType<Slot414FreeSpinsEndWorker>().Named<IWorker>(Workers.FreeSpinsEndWorker).InstancePerLifetimeScope();
            builder.RegisterType<Slot414FreeSpinsRecoveryWorker>().Named<IWorker>(Workers.FreeSpinRecoveryWorker).InstancePerLifetimeScope();
            // Its free spins' begin and end composites, by its worker names: the start popup, then the begin worker; the end popup, then the
            // end worker (as 421's, whose re-trigger popup its free spins' module takes, composes its own; no file composed them).
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Popup_TriggerFreeSpins_ShowPopup"),
                    c.ResolveNamed<IWorker>(Workers.BeginFreeSpinsWorker)))
                .Named<IWorker>(Workers.BeginFreeSpinsCompositeWorker).InstancePerLifetimeScope();
            builder.Register(c => new CompositeSeriesWorker(c.ResolveNamed<IWorker>("Popup_EndFreeSpins_ShowPopup"),
                    c.ResolveNamed<IWorker>(Workers.FreeSpinsEndWorker)))
                .Named<IWorker>(Workers.EndFreeSpinsCompositeWorker).InstancePerLifetimeScope();
            // Its free spins' begin as the scatter's spin goes into them, their recovery as a start goes into them, and their end's as the
            // state machine enters it (no file binds them).
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.BeginFreeSpinsCompositeWorker))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<ScatterToFreeSpin<SpinResponse>>("Scatter", "FreeSpin")))
                .InstancePerLifetimeScope();
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.FreeSpinRecoveryWorker))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<InitToFreeSpinRecovery<SpinResponse>>("InitGame", "FreeSpinRecovery")))
                .InstancePerLifetimeScope();
            builder.RegisterType<WorkerStateMachineController>().As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.EndFreeSpinsCompositeWorker))
                .WithParameter(TypedParameter.From("EndOfFreeSpins"))
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot414FreeSpinsProgressionWorker>().Named<IWorker>(Workers.ProgressionWinlineWorker).InstancePerLifetimeScope();
            builder.Register(c => c.Resolve<Slot414ProgressionWorker>()).Named<IWorker>(Workers.ProgressionWorker).InstancePerLifetimeScope();
            builder.RegisterType<Slot414ProgressionRestoreWorker>().Named<IWorker>(Workers.ProgressionRestoreWorker).InstancePerLifetimeScope();
            // The pots' fill as the start tells it, as the machine starts into idle (its recoveries restore it themselves; no file bound it).
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.ProgressionRestoreWorker))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<InitToIdle<SpinResponse>>("InitGame", "Idle")))
                .InstancePerLifetimeScope();
            // The win lines, which its re-spins' begin plays beside the progression: its win line provider on the frame pulse.
            builder.Register(c => new SlotActionWorker(c.Resolve<Evtero.IFramePulse>(), c.Resolve<Slot414RegularSpinNoWinLineActionProvider>()))
                .Named<IWorker>(Workers.WinLinesAnimationWorker)
                .InstancePerLifetimeScope();
        }

        /// <summary>The footer: the game state machine's footer over the machine's total-win footer without lines.</summary>
        private void RegisterFooter(ContainerBuilder builder)
        {
            builder.RegisterType<Slot414FooterWithGameStateMachineWithText<Slot414FooterWithTotalWinWithoutLines>>()
                .As<FooterComponent>()
                .InstancePerLifetimeScope();
            builder.RegisterType<SpinStopFooterDecoratorComponent>().AsSelf().As<ISpinStopFooter>().InstancePerLifetimeScope();
            // The footer to busy-spin as its re-spins begin (the re-spins' module's begin sequence takes it by its type).
            builder.RegisterType<FooterToBusySpinWorker>().InstancePerLifetimeScope();
            // The footer's win as its re-spins' end flow adds to it.
            builder.RegisterType<FooterWinAmountController>().AsSelf().As<IFooterWinAmountController>().As<IFooterWinAmountCalculatorController>()
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot414TotalWinAnimationComponentNew>().As<TotalWinAnimationComponentNew>().InstancePerLifetimeScope();
        }

        /// <summary>The free spins' top tapes and the base game's icons, swapped on the free spins' start and end; the fake reels.</summary>
        private void RegisterIcons(ContainerBuilder builder)
        {
            builder.RegisterType<Slot273IconsSwitcher>().InstancePerLifetimeScope();
            builder.RegisterType<Slot414IconsReplacer>().As<ISlot414IconsReplacer>().InstancePerLifetimeScope();
            builder.RegisterType<Slot414TopTapesReplacer>().As<ISlot414TopTapesReplacer>().InstancePerLifetimeScope();
            // The fake reels its re-spins' begin, end and recovery workers update: each engine's from its game config, turned
            // reel by reel (as 450's fake reels' module gives them).
            builder.RegisterType<Slot355MultiEngineFakeReelsProvider>().As<IMultiEngineFakeReelsProvider>().InstancePerLifetimeScope();
            builder.Register(c => new Slot311FakeReelsProviderTransposeDecorator(c.Resolve<IMultiEngineFakeReelsProvider>()))
                .As<IFakeReelsProvider>()
                .InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineFakeReelsController>().As<IFakeReelsController>().InstancePerLifetimeScope();
        }

        /// <summary>
        /// The scatters' anticipation on 409's anticipators (the machine's sibling: its scene's anticipators' holder and
        /// sound); no config of the machine tells its reels' limits or timings, so they are invented (two scatters from
        /// the third reel on).
        /// </summary>
        private void RegisterAnticipation(ContainerBuilder builder)
        {
            builder.RegisterType<AnticipationComponent>().InstancePerLifetimeScope();
            builder.RegisterType<AnticipationProvider>().As<IAnticipationProvider>().InstancePerLifetimeScope();
            builder.RegisterInstance(new AnticipationConfig { SpinSpeed = 1, AccelerationDuration = 300, Duration = 1000 }).As<IAnticipationConfig>();
            builder.RegisterInstance(new AnticipationCalculatorConfig
            {
                ReelIndexLimit = new Range { Min = 2, Max = 4 },
                IconCountLimit = new Range { Min = 2, Max = 2 }
            });
            builder.RegisterType<OneChanceCalculator>().As<IAnticipatorCalculator>().InstancePerLifetimeScope();
            builder.RegisterType<AnticipationController>()
                .As<IAnticipationController>()
                .WithParameter((p, c) => p.ParameterType == typeof(IList<int>), (p, c) => c.Resolve<Slot367IconsConfig>().FreeSpinsIcons)
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot409AnticipatorFactory>()
                .As<IReelAnticipatorFactory>()
                .WithParameter((p, c) => p.ParameterType == typeof(IList<int>), (p, c) => c.Resolve<Slot367IconsConfig>().FreeSpinsIcons)
                .InstancePerLifetimeScope();
        }

        /// <summary>The builder's components that take what no shared module gives.</summary>
        private void RegisterComponents(ContainerBuilder builder)
        {
            builder.Register(c => new LandedIconComponent(c.Resolve<Slot367IconsConfig>().FreeSpinsIcons, "anim", "anim", "default"))
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot367CompositeLandingAnimatorComponentWithoutDelay>().InstancePerLifetimeScope();
            builder.Register(c => new InfoTooltipComponent(c.Resolve<ITouchAreaProvider>(), "btn_info")).InstancePerLifetimeScope();
            builder.Register(c => new Slot414CustomBackgroundComponent()).InstancePerLifetimeScope();
            builder.Register(c => new AutoSpinsFreeSpinsSoundComponent(c.Resolve<SlotStateListenerComponent>(), "reels_spin_2", "reels_spin_1", "reels_spin_3"))
                .InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineIconsDrawOrderComponent>().UsingConstructor().InstancePerLifetimeScope();
        }
    }
}
