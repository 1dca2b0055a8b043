/*
 * Registers in Autofac the services behind the Slot414 re-spins feature: the spin start and stop
 * actions, the popups, the sticky icon and collect flow, the counter, the trail, win box, lion and
 * pot processors, and the workers that the game state machine runs on its re-spin transitions.
 * Small workers are joined into named sequence, parallel and conditional composites. Those
 * composites are then bound to transition and state controllers, keyed by a transition type and a
 * pair of state names. Nothing here runs a flow; the container builds each object when it is first
 * resolved. Each registration gets one instance per lifetime scope, except where noted.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers.SingleStructure;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Structure.SingleStructure;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Animation.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.SkippableToken;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.Footer.Worker;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot367.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot367.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot367.Popups.Jackpots;
using ZALVETIA.Machines.Slot.Slot.Slot367.Popups.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot414.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot414.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Lions;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Pots;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Pots.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails;
using ZALVETIA.Machines.Slot.Slot.Slot414.Features.Trails.WinBoxes;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Collect;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Sticky.IconMovement;
using ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Workers;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Module
{
    /// <summary>
    /// Autofac module for the Slot414 re-spins feature; the host adds it with RegisterModule, and
    /// Autofac then calls Load on the builder.
    /// </summary>
    public class Slot414ReSpinsModule : Autofac.Module
    {
        /// <summary>
        /// Registration name used to pick which ISocialJackpotItemAnticipationController is
        /// injected into the re-spin start action provider and the end-of-re-spins worker; if it is
        /// "X", both receive the instance registered under the name "X".
        /// </summary>
        private readonly string _socialJackpotDependencyConstant;

        /// <summary>
        /// The caller chooses the anticipation controller name, so this module is not tied to one
        /// jackpot registration.
        /// </summary>
        public Slot414ReSpinsModule(string socialJackpotDependencyConstant)
        {
            _socialJackpotDependencyConstant = socialJackpotDependencyConstant;
        }

        /// <summary>
        /// Runs once, while the container is being built; no service is resolved here, so the order
        /// of steps matters only where several registrations share one service type.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Named registration: it is found by ActionProviders.ReSpinStart, not by the interface
            // alone, and the start spin worker below depends on that name.
            builder
                .RegisterType<Slot414ReSpinSlotStartActionProvider>()
                .Named<ISlotActionProvider>(ActionProviders.ReSpinStart)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .WithParameter(ResolvedParameter.ForNamed<ISocialJackpotItemAnticipationController>(_socialJackpotDependencyConstant))
                .InstancePerLifetimeScope();

            // The stop provider uses the same "FreeSpinsSounds" sound model as the start provider,
            // but it takes no jackpot anticipation controller.
            builder
                .RegisterType<Slot414ReSpinSlotStopActionProvider>()
                .Named<ISlotActionProvider>(ActionProviders.ReSpinStop)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();

            // Registered as its own type only, so consumers must ask for
            // MultiModeSwitcherInitComponent itself.
            builder
                .RegisterType<MultiModeSwitcherInitComponent>()
                .InstancePerLifetimeScope();

            // One registration with three service types: within a lifetime scope, resolving the
            // concrete type, the base class or the interface all return the same switcher
            // instance.
            builder
                .RegisterType<DefaultMultiModeSlotSwitcher>()
                .AsSelf()
                .As<MultiModeSlotSwitcherBase>()
                .As<IMultiModeSlotSwitcher>()
                .InstancePerLifetimeScope();

            // Adds the shared popup modules plus the Slot414 start popup controller.
            RegisterReSpinPopups(builder);

            // Registers the workers and binds them to state machine transitions and states.
            RegisterWorkers(builder);

            // First of two registrations for ISlot414ReelAreaIconMovementController; this one is
            // built with false and the rhombus reel engine. Autofac lets the later registration
            // win a single Resolve, so this instance is only obtained by resolving the whole
            // collection.
            builder
                .Register(c => new Slot414RhombusWrapperReelsAreaIconMovementController(
                    false,
                    c.Resolve<IRhombusReelEngine>(),
                    c.Resolve<Evtero.IFramePulse>(),
                    c.Resolve<IReelEngine>(),
                    c.Resolve<ISlotSceneProvider>(),
                    c.Resolve<Slot414MainConfig>().StickyConfig.Holder,
                    c.Resolve<Slot414MainConfig>().StickyConfig.EmptyIconId))
                .As<ISlot414ReelAreaIconMovementController>()
                .InstancePerLifetimeScope();

            // Built with true and without the rhombus engine; being registered last, it is what a
            // plain Resolve<ISlot414ReelAreaIconMovementController>() returns. Both controllers
            // take the holder and empty icon id from the same sticky config.
            builder
                .Register(c => new Slot414ReelsAreaIconMovementController(
                    true,
                    c.Resolve<Evtero.IFramePulse>(),
                    c.Resolve<IReelEngine>(),
                    c.Resolve<ISlotSceneProvider>(),
                    c.Resolve<Slot414MainConfig>().StickyConfig.Holder,
                    c.Resolve<Slot414MainConfig>().StickyConfig.EmptyIconId))
                .As<ISlot414ReelAreaIconMovementController>()
                .InstancePerLifetimeScope();

            // The Slot414 re-spins reuse the Slot367 chip value provider and sticky icon provider
            // interfaces, while the controller, processor and boost flow types are Slot414 ones.
            builder
                .RegisterType<Slot367ChipsValueProvider>()
                .As<ISlot367ChipsValueProvider>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414StickyIconController>()
                .As<IStickyIconController>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414StickyIconProcessor>()
                .As<ISlot367StickyIconProcessor>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414IconMovementProvider>()
                .As<ISlot414IconMovementProvider>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414StickyIconBoostFlowController>()
                .As<ISlot367StickyIconBoostFlowController>()
                .InstancePerLifetimeScope();

            // The collect flow controller is looked up through its own Slot414 interface, apart
            // from the Slot367 sticky interfaces.
            builder
                .RegisterType<Slot414CollectFlowController>()
                .As<ISlot414CollectFlowController>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot367StickyIconProvider>()
                .As<ISlot367StickyIconProvider>()
                .InstancePerLifetimeScope();

            // One re-spin reel state controller per lifetime scope, so every consumer in the scope
            // sees the same reel state.
            builder
                .RegisterType<Slot414ReSpinReelStateController>()
                .As<ISlot414ReSpinReelStateController>()
                .InstancePerLifetimeScope();

            // Registered as its own type only; consumers inject Slot367JackpotPopupController
            // directly.
            builder
                .RegisterType<Slot367JackpotPopupController>()
                .InstancePerLifetimeScope();

            // The end flow's waits, cut short by the stop button (as 424's re-spins' module registers it).
            builder.RegisterType<SlotSkippableTokenProvider>().InstancePerLifetimeScope();

            // Counter and trail registrations come last, but they do not depend on that order,
            // because resolution happens only after the container is built.
            RegisterCounter(builder);

            RegisterTrailFeatures(builder);
        }

        /// <summary>
        /// The re-spin counter comes from the Slot367 types: its config is exposed as the generic
        /// custom indicator config, and the controller as its own type.
        /// </summary>
        private void RegisterCounter(ContainerBuilder builder)
        {
            builder
                .RegisterType<Slot367RespinCounterConfig>()
                .As<ICustomReSpinsIndicatorConfig>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot367ReSpinCounterController>()
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Each trail, win box and lion processor is registered as a default and an extended pair
        /// under one interface. A bool constructor argument marks them, false for the default and
        /// true for the extended. Because the extended one is registered second, a single Resolve
        /// returns it; IEnumerable&lt;T&gt; returns both, default first.
        /// </summary>
        private void RegisterTrailFeatures(ContainerBuilder builder)
        {
            // TypedParameter.From(false) fills whichever constructor parameter has type bool; a
            // second bool parameter would receive the same value.
            builder
                .RegisterType<Slot414DefaultTrailProcessor>()
                .WithParameter(TypedParameter.From(false))
                .As<ISlot414TrailProcessor>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414ExtendedTrailProcessor>()
                .WithParameter(TypedParameter.From(true))
                .As<ISlot414TrailProcessor>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414DefaultTrailWinBoxProcessor>()
                .WithParameter(TypedParameter.From(false))
                .As<ISlot414TrailWinBoxProcessor>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414ExtendedTrailWinBoxProcessor>()
                .WithParameter(TypedParameter.From(true))
                .As<ISlot414TrailWinBoxProcessor>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414DefaultLionsProcessor>()
                .WithParameter(TypedParameter.From(false))
                .As<ISlot414LionsProcessor>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414ExtendedLionsProcessor>()
                .WithParameter(TypedParameter.From(true))
                .As<ISlot414LionsProcessor>()
                .InstancePerLifetimeScope();

            // The re-spin win box, footer trail, end flow and pots each have a single
            // implementation.
            builder
                .RegisterType<Slot414ReSpinWinBoxProcessor>()
                .As<ISlot414ReSpinWinBoxProcessor>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414FooterTrailProcessor>()
                .As<ISlot414FooterTrailProcessor>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414ReSpinEndFlowController>()
                .As<ISlot414ReSpinEndFlowController>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414PotsController>()
                .As<ISlot414PotController>()
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Nested modules are loaded into this same builder, so their registrations join this
        /// container.
        /// </summary>
        private void RegisterReSpinPopups(ContainerBuilder builder)
        {
            builder.RegisterModule<ReSpinPopupsCommonModule>();

            // The start and end popup modules are both given the single closing structure, which
            // matches the single-structure start controller registered below.
            builder.RegisterModule(new SingleStructureReSpinsStartPopupModule(PopupClosingStructureType.SingleStructure));

            builder.RegisterModule(new SingleStructureReSpinsEndPopupModule(PopupClosingStructureType.SingleStructure));

            // It has no lifetime call, so Autofac keeps its default and creates a new instance on
            // every resolve. ExternallyOwned stops the container from disposing it when the scope
            // ends.
            builder
                .RegisterType<Slot367SingleStructureReSpinsStartPopupButtonCloseController>()
                .ExternallyOwned();

            // The generic argument ties the start popup controller to the Slot367 close button
            // controller registered just above.
            builder
                .RegisterType<SingleStructureReSpinsStartController<Slot367SingleStructureReSpinsStartPopupButtonCloseController>>()
                .As<IReSpinsStartPopupController>()
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// The workers are plain types or names, and the transition controllers look them up by
        /// name. A name that is resolved here but registered nowhere in the container only fails
        /// when that composite is first built.
        /// </summary>
        private void RegisterWorkers(ContainerBuilder builder)
        {
            builder
                .RegisterType<Slot414BeginReSpinsWorker>()
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414ProgressionWorker>()
                .InstancePerLifetimeScope();

            // Exposed only under the name "ReSpinsRecovery", which the RespinsRecovery state
            // controller below resolves.
            builder
                .RegisterType<Slot414ReSpinsRecoveryWorker>()
                .Named<IWorker>("ReSpinsRecovery")
                .InstancePerLifetimeScope();

            // Runs the progression and win line animation workers side by side. The name
            // "ProgressionWorker" is a separate registration from the Slot414ProgressionWorker
            // type registered above.
            builder
                .Register(c => new CompositeParallelWorker(
                    c.ResolveNamed<IWorker>("ProgressionWorker"),
                    c.ResolveNamed<IWorker>("WinLinesAnimationWorker")
                ))
                .Named<IWorker>("ParallelProgressionWinlineWorker")
                .InstancePerLifetimeScope();

            // Order of the re-spins entry: the footer is set to busy-spin first, then the
            // progression and win lines run together, and only after that does the Slot414 begin
            // worker run.
            builder
                .Register(c => new CompositeSequenceWorker(
                    c.Resolve<FooterToBusySpinWorker>(),
                    c.ResolveNamed<IWorker>("ParallelProgressionWinlineWorker"),
                    c.Resolve<Slot414BeginReSpinsWorker>()))
                .Named<IWorker>("BeginReSpins")
                .InstancePerLifetimeScope();

            // Two transition controllers share the BeginReSpins worker: one for Stop to
            // BeginRespins and one for ExtraWin to BeginRespins. Both use the StopToBeginRespins
            // transition type.
            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("BeginReSpins"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<StopToBeginRespins<SpinResponse>>("Stop", "BeginRespins")))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("BeginReSpins"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<StopToBeginRespins<SpinResponse>>("ExtraWin", "BeginRespins")))
                .InstancePerLifetimeScope();

            // Binds the "RespinsRecovery" state to the recovery worker. The string argument is the
            // state name, which is not the same as the worker's registration name.
            builder
                .RegisterType<WorkerStateMachineController>()
                .As<ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State.IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("ReSpinsRecovery"))
                .WithParameter(TypedParameter.From("RespinsRecovery"))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<Slot414ReSpinStopWorker>()
                .Named<IWorker>("ReSpinStopWorker")
                .InstancePerLifetimeScope();

            // The upgrade worker and the plain stop worker stay separately named so that the
            // conditional worker below can receive both.
            builder
                .RegisterType<Slot414ReSpinsUpgradeWorker>()
                .Named<IWorker>("ReSpinStopUpgradeWorker")
                .InstancePerLifetimeScope();

            // The upgrade worker is passed first and the plain stop worker second, together with
            // the condition provider and the IsRespinUpgrade key; the composite is registered as
            // "ReSpins".
            builder
                .Register(c => new ConditionalWorker(
                    c.ResolveNamed<IWorker>("ReSpinStopUpgradeWorker"),
                    c.ResolveNamed<IWorker>("ReSpinStopWorker"),
                    c.Resolve<IConditionProvider>(),
                    Slot367ConditionConstants.IsRespinUpgrade))
                .Named<IWorker>("ReSpins")
                .InstancePerLifetimeScope();

            // The same SlotActionWorker type is registered twice under different names, each fed a
            // different named action provider. Placing WithParameter after the lifetime call does
            // not change how Autofac applies it.
            builder
                .RegisterType<SlotActionWorker>()
                .Named<IWorker>("ReSpinStopSpin")
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>(ActionProviders.ReSpinStop));

            builder
                .RegisterType<SlotActionWorker>()
                .Named<IWorker>("ReSpinStartSpin")
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>(ActionProviders.ReSpinStart));

            // Like the start action provider, the end worker receives the anticipation controller
            // chosen by the module's constructor argument.
            builder
                .RegisterType<Slot414EndOfReSpinsWorker>()
                .Named<IWorker>("EndOfReSpins")
                .WithParameter(ResolvedParameter.ForNamed<ISocialJackpotItemAnticipationController>(_socialJackpotDependencyConstant))
                .InstancePerLifetimeScope();

            builder
                .RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("EndOfReSpins"))
                .WithParameter(TypedParameter.From("EndOfRespins"))
                .InstancePerLifetimeScope();

            // The footer busy-stop update runs both before and after the start spin action. It is
            // resolved twice by the same name, so each use follows that registration's lifetime.
            builder
                .Register(c => new CompositeSequenceWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                    c.ResolveNamed<IWorker>("ReSpinStartSpin"),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop")))
                .Named<IWorker>(Workers.ReSpinStartSpinWithFooterUpdate)
                .InstancePerLifetimeScope();

            // Same footer bracketing as above, wrapped around the stop spin action.
            builder
                .Register(c => new CompositeSequenceWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                    c.ResolveNamed<IWorker>("ReSpinStopSpin"),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop")))
                .Named<IWorker>(Workers.ReSpinStopSpinWithFooterUpdate)
                .InstancePerLifetimeScope();

            // Moving from Respins to MakeRequest runs the start spin with its footer updates.
            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.ReSpinStartSpinWithFooterUpdate))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<RespinsToMakeRequest>("Respins", "MakeRequest")))
                .InstancePerLifetimeScope();

            // The stop spin sequence is bound twice for MakeRequest to Stop, once for
            // MakeRequestToStopRespins and once for MakeRequestToEndRespins, so whichever
            // transition type fires, the same worker runs.
            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.ReSpinStopSpinWithFooterUpdate))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopRespins<SpinResponse>>("MakeRequest", "Stop")));

            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.ReSpinStopSpinWithFooterUpdate))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToEndRespins<SpinResponse>>("MakeRequest", "Stop")));

            // The conditional "ReSpins" worker runs on both Stop to Respins and Stop to
            // EndOfRespins, so the upgrade check happens before the end state as well.
            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("ReSpins"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<StopToRespins<SpinResponse>>("Stop", "Respins")));

            builder
                .RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("ReSpins"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<StopToEndRespins<SpinResponse>>("Stop", "EndOfRespins")));
        }

        /// <summary>
        /// Registration names for the two action providers; each value equals its identifier.
        /// </summary>
        private static class ActionProviders
        {
            public const string ReSpinStop = "ReSpinStop";
            public const string ReSpinStart = "ReSpinStart";
        }

        /// <summary>
        /// nameof makes each value equal to its own identifier, so Workers.ReSpins is "ReSpins" and
        /// matches the literal names used in the registrations above.
        /// </summary>
        private static class Workers
        {
            public const string BeginReSpins = nameof(BeginReSpins);
            public const string ReSpinsRecovery = nameof(ReSpinsRecovery);
            public const string ReSpinStartSpin = nameof(ReSpinStartSpin);
            public const string ReSpinStopSpin = nameof(ReSpinStopSpin);
            public const string ReSpins = nameof(ReSpins);
            public const string ReSpinStopWorker = nameof(ReSpinStopWorker);
            public const string ReSpinStopUpgradeWorker = nameof(ReSpinStopUpgradeWorker);
            public const string EndOfReSpins = nameof(EndOfReSpins);
            public const string ReSpinStartSpinWithFooterUpdate = nameof(ReSpinStartSpinWithFooterUpdate);
            public const string ReSpinStopSpinWithFooterUpdate = nameof(ReSpinStopSpinWithFooterUpdate);
            public const string ParallelProgressionWinlineWorker = nameof(ParallelProgressionWinlineWorker);
        }
    }
}
