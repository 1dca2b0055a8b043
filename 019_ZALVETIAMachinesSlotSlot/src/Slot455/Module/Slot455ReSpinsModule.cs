/*
 * Wires the respins feature of this slot into an Autofac container: action providers, a mode
 * switcher, an event stream, the sticky-coin and counter controllers, and the workers that run on
 * state-machine transitions. Load registers the top-level services first, then delegates to three
 * helpers. Workers are keyed by the string names in the nested constant classes. Composite workers
 * and transition controllers look those names up when they are resolved, not when they are
 * registered. Most services use InstancePerLifetimeScope, so every consumer in one scope shares a
 * single instance.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Slot.Components;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Shared.SharedSlot.Environment;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.EndReSpinsFlyElements;
using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model;
using Slots.Common;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using ZALVETIA.Machines.Slot.Slot.Slot455.ActionProviders;
using ZALVETIA.Machines.Shared.Scene.Environments.EventStreams;


namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module
{
    /// <summary>
    /// Only adds registrations and holds no state. Nothing is built until the container resolves a
    /// service, so the order of registrations matters only where one service type is registered
    /// more than once.
    /// </summary>
    public class Slot455ReSpinsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The start and stop providers are keyed by name and each takes the sound model
            // registered as "FreeSpinsSounds". Any constructor parameter of type IReelSoundModel
            // is filled from that named registration instead of the default one.
            builder.RegisterType<Slot455ReSpinSlotStartActionProvider>()
                .Named<ISlotActionProvider>(ActionProviders.ReSpinStart)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455ReSpinSlotStopActionProvider>()
                .Named<ISlotActionProvider>(ActionProviders.ReSpinStop)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();

            builder.RegisterType<MultiModeSwitcherInitComponent>()
                .InstancePerLifetimeScope();

            // Exposing one registration under three service types means a request for the class,
            // the base or the interface returns the same instance within a lifetime scope.
            builder.RegisterType<DefaultMultiModeSlotSwitcher>()
                .AsSelf()
                .As<MultiModeSlotSwitcherBase>()
                .As<IMultiModeSlotSwitcher>()
                .InstancePerLifetimeScope();

            builder.RegisterType<SharedSlotEventStream>()
                .InstancePerLifetimeScope();

            // RespinsFlow
            RegisterWorkers(builder);
            // Order among these helper calls is free. Each one only adds registrations, and none
            // resolves anything.
            RegisterRespinCounter(builder);
            RegisterRespinStickyCoins(builder);

            builder.RegisterType<Slot455ReSpinsIntroController>()
                .InstancePerLifetimeScope();



        }

        private void RegisterRespinStickyCoins(ContainerBuilder builder)
        {
            // TypedParameter matches constructor parameters by type, so the string goes to the
            // single string parameter and -1 to the int parameter. A second parameter of either
            // type would make the match ambiguous.
            builder.RegisterType<Slot455ReelsAreaIconMovementController>()
                .WithParameter(TypedParameter.From("sticky_holder"))
                .WithParameter(TypedParameter.From(-1))
                .As<IIconMovementController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455ReSpinReelStateController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot355NewStickyIconsProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455StickyIconsProcessor>()
                .As<ISlot455StickyIconProcessor>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455StickyIconsProvider>()
                .As<ISlot455StickyIconsProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<StickyIconController>()
                .As<IStickyIconController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455ScatterAnimationController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455ReSpinsEndController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455FlyController>()
                .InstancePerLifetimeScope();

            // These two registrations have no lifetime call, so Autofac's default of one instance
            // per dependency applies. The "fs" and "mt" keys differ only in which named indicator
            // config fills the ICustomFreeSpinsIndicatorConfig parameter.
            builder.RegisterType<Slot455AccumulatorCounterController>()
                .WithParameter(ResolvedParameter.ForNamed<ICustomFreeSpinsIndicatorConfig>("fsIndicatorConfig"))
                .Named<Slot455AccumulatorCounterController>("fs");

            builder.RegisterType<Slot455AccumulatorCounterController>()
                .WithParameter(ResolvedParameter.ForNamed<ICustomFreeSpinsIndicatorConfig>("multiplierIndicatorConfig"))
                .Named<Slot455AccumulatorCounterController>("mt");

            // The controller is built by hand so that its two counter controllers can be chosen by
            // the "fs" and "mt" keys, which plain constructor injection cannot do. This
            // registration comes after the RegisterType for the same class above, so it is the one
            // Autofac returns when Slot455ReSpinsEndController is resolved.
            builder.Register(c => new Slot455ReSpinsEndController(
                    c.ResolveNamed<Slot455AccumulatorCounterController>("fs"),
                    c.ResolveNamed<Slot455AccumulatorCounterController>("mt"),
                    c.Resolve<Slot455CountersRevealController>(),
                    c.Resolve<IStickyIconController>(),
                    c.Resolve<Slot455FlyController>(),
                    c.Resolve<IResponseProvider<Slot455MaasSpinModel>>(),
                    c.Resolve<Slot455ReSpinEndFlowConfig>()))
                .AsSelf()
                .InstancePerLifetimeScope();

            // The lambda runs on every resolve because no lifetime is set, so each consumer gets a
            // new config object holding these scene ids and animation state names. The multiplier
            // config below has the same shape with its own ids.
            builder.Register(c => new DefaultCustomFreeSpinsIndicatorConfig
                {
                    CounterContainerId = "fs_counter",
                    CounterTxtId = "txt_freeSpins",
                    CounterAnimState = "win_fs_rs",
                    CounterShowState = "show_fs_rs"
                })
                .Named<ICustomFreeSpinsIndicatorConfig>("fsIndicatorConfig");

            builder.Register(c => new DefaultCustomFreeSpinsIndicatorConfig
                {
                    CounterContainerId = "multiplier_counter",
                    CounterTxtId = "txt_multiplier",
                    CounterAnimState = "win_multi_rs",
                    CounterShowState = "show_multi_rs"
                })
                .Named<ICustomFreeSpinsIndicatorConfig>("multiplierIndicatorConfig");

            builder.RegisterType<Slot455CountersRevealController>()
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Binds the respins indicator interface to this slot's controller, one instance per
        /// lifetime scope.
        /// </summary>
        private void RegisterRespinCounter(ContainerBuilder builder)
        {
            builder.RegisterType<Slot455CustomReSpinsIndicatorController>()
                .As<ICustomReSpinsIndicatorController>()
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Registers named workers, composites built from them, and the controllers that attach
        /// workers to transitions and states. A worker name that is resolved but has no
        /// registration in the container makes that resolve throw.
        /// </summary>
        private void RegisterWorkers(ContainerBuilder builder)
        {
            builder.RegisterType<Slot455BeginReSpinsWorker>()
                .Named<IWorker>(Workers.BeginReSpins)
                .InstancePerLifetimeScope();

            // Arguments go to the constructor in this order: event stream, popup manager, event
            // aggregator, then the footer busy-stop worker, the win-lines worker and the
            // begin-respins worker. Workers.BeginReSpins is registered just above, but the other
            // two names must come from other registrations in the container.
            builder.Register(c =>
            {
                return new CompositeSeriesWorkerWithEventStreamExceptionLogger(
                    c.Resolve<SharedSlotEventStream>(),
                        c.Resolve<IMachineOpenPopupManager>(),
                        c.Resolve<IEventAggregator>(),
                        c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                        c.ResolveNamed<IWorker>("WinLinesWorker"),
                        c.ResolveNamed<IWorker>(Workers.BeginReSpins)
                );
            }).Named<IWorker>(Workers.CompositeBeginReSpins)
                .InstancePerLifetimeScope();

            // Before the respin start action, the footer is switched to its busy-spin state.
            builder.Register(c =>
            {
                return new CompositeSeriesWorker(
                        c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                        c.ResolveNamed<IWorker>(Workers.ReSpinStartSpin)
                );
            }).Named<IWorker>(Workers.CompositeReSpinStartSpin)
                .InstancePerLifetimeScope();

            // The after-stop worker is looked up here by a string literal equal to
            // Workers.AfterStopSpinWorker. It is registered further down, which works because this
            // lambda only runs at resolve time.
            builder.Register(c =>
            {
                return new CompositeSeriesWorker(
                        c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                        c.ResolveNamed<IWorker>(Workers.ReSpinStopSpin),
                        c.ResolveNamed<IWorker>("AfterStopSpinWorker")
                );
            }).Named<IWorker>(Workers.CompositeReSpinStopSpin)
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455ReSpinsRecoveryWorker>()
                .Named<IWorker>(Workers.ReSpinsRecovery)
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455AfterStopSpinWorker>()
                .Named<IWorker>("AfterStopSpinWorker")
                .InstancePerLifetimeScope();

            // Each WorkerTransitionController pairs one worker with a TransitionIndex built from a
            // transition type and its source and target state names. Every controller here is
            // registered as ITransitionController, so resolving IEnumerable<ITransitionController>
            // returns all of them, while a single resolve returns only the last one.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeBeginReSpins))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<StopToBeginRespins<SpinResponse>>("Stop", "BeginRespins")))
                .InstancePerLifetimeScope();

            // Going from Stop to ExtraWin runs only the worker named "UpdateFooterWorker", not the
            // begin-respins composite.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("UpdateFooterWorker"))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<StopToBeginReSpinsExtraWin<SpinResponse>>("Stop", "ExtraWin")))
                .InstancePerLifetimeScope();

            // Uses the same composite as the Stop-to-BeginRespins controller, so respins begin the
            // same way whether or not an extra win came first. The transition type is the same;
            // only the source state differs.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeBeginReSpins))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<StopToBeginRespins<SpinResponse>>("ExtraWin", "BeginRespins")))
                .InstancePerLifetimeScope();

            // Attaches the recovery worker to the state named "RespinsRecovery" rather than to a
            // transition. The string has to match the state name used by the state machine.
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.ReSpinsRecovery))
                .WithParameter(TypedParameter.From("RespinsRecovery"))
                .InstancePerLifetimeScope();

            // The stop worker takes the provider keyed ReSpinStop, while the generic
            // SlotActionWorker below takes the one keyed ReSpinStart. The two spin phases differ
            // only in which provider is injected.
            builder.RegisterType<Slot455ReSpinStopWorker>()
                .Named<IWorker>(Workers.ReSpinStopSpin)
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>(ActionProviders.ReSpinStop))
                .InstancePerLifetimeScope();

            builder.RegisterType<SlotActionWorker>()
                .Named<IWorker>(Workers.ReSpinStartSpin)
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>(ActionProviders.ReSpinStart))
                .InstancePerLifetimeScope();

            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStartSpin))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<RespinsToMakeRequest>("Respins", "MakeRequest")))
                .InstancePerLifetimeScope();

            // This controller and the next both go from MakeRequest to Stop and run the same stop
            // composite. They differ only in the transition type passed to
            // TransitionIndex.FromType, MakeRequestToStopRespins here and MakeRequestToEndRespins
            // below.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStopSpin))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopRespins<SpinResponse>>("MakeRequest", "Stop")))
                .InstancePerLifetimeScope();


            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStopSpin))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToEndRespins<SpinResponse>>("MakeRequest", "Stop")))
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot455EndOfReSpinsWorker>()
                .Named<IWorker>(Workers.EndOfReSpins)
                .InstancePerLifetimeScope();

            // Attaches the end-of-respins worker to the state named "EndOfRespins", in the same
            // way as the recovery state above.
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.EndOfReSpins))
                .WithParameter(TypedParameter.From("EndOfRespins"))
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Registration keys shared by the action providers and the workers that consume them. A
        /// key that differs between registration and lookup makes the lookup fail when it is
        /// resolved.
        /// </summary>
        private static class ActionProviders
        {
            public const string ReSpinStop = "ReSpinStop";
            public const string ReSpinStart = "ReSpinStart";
        }

        /// <summary>
        /// Names that workers are registered and looked up under. Some lookups in this module use
        /// string literals such as "AfterStopSpinWorker" and "UpdateFooterWorker", so those
        /// literals must stay equal to these constants.
        /// </summary>
        private static class Workers
        {
            public const string BeginReSpins = "BeginReSpins";
            public const string CompositeBeginReSpins = "CompositeBeginReSpins";
            public const string ReSpinsRecovery = "ReSpinsRecovery";
            public const string ReSpinStartSpin = "ReSpinStartSpin";
            public const string ReSpinStopSpin = "ReSpinStopSpin";
            public const string ReSpins = "ReSpins";
            public const string EndOfReSpins = "EndOfReSpins";
            public const string CompositeReSpinStartSpin = "CompositeReSpinStartSpin";
            public const string CompositeReSpinStopSpin = "CompositeReSpinStopSpin";
            public const string AfterStopSpinWorker = "AfterStopSpinWorker";
            public const string UpdateFooterWorker = "UpdateFooterWorker";
        }
    }
}
