/*
 * Registers Slot451's respins feature with Autofac: start and stop action providers, start and end
 * popups, the counter, reel state and tally controllers, and the workers for each respins step.
 * Named workers are handed to WorkerTransitionController or WorkerStateMachineController
 * instances, each paired with a TransitionIndex or a state name, which ties a worker to a move in
 * the game state machine. The flow covers entering respins from Stop or ExtraWin, the inner loop
 * Respins to MakeRequest to Stop, recovery, and the end state. Every registration made directly
 * here is InstancePerLifetimeScope, so a scope holds one instance of each.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    using ActionProviders;
    using Actions;
    using Autofac;
    using Autofac.Core;
    using Core.BaseGame.GameStateMachine.Transitions.ExtraWin;
    using Core.BaseGame.GameStateMachine.Transitions.Infra;
    using Core.BaseGame.GenericStateMachine;
    using Core.ReelNetAPI;
    using Core.Sounds;
    using Features.Respins;
    using Features.Respins.Counter;
    using Features.Respins.Popups;
    using Features.Respins.Tally;
    using Features.Respins.Workers;
    using RespinsSlot.Transitions;
    using Shared.Popups;
    using Shared.Popups.ReSpins.Data.End;
    using Shared.Popups.ReSpins.Modules.Infra;
    using Shared.Popups.ReSpins.Modules.Structure.SingleStructure;
    using Shared.Scene.Environments.EventStreams;
    using Shared.SharedSlot.Environment;
    using Shared.Slot.Components.CustomReSpinsIndicator;
    using Shared.Slot.SlotCommon.GameStateMachine.State;
    using Shared.Slot.SlotCommon.GameStateMachine.Transitions;
    using Shared.Slot.WorkersInfra.StateMachine;
    using Shared.Slot.WorkersInfra.Workers;

    public class Slot451ReSpinsModule : Module
    {
        /// <inheritdoc />
        protected override void Load(ContainerBuilder builder)
        {

            // Both action providers receive the IReelSoundModel registered under the name
            // "FreeSpinsSounds" instead of an unnamed one; the start and stop workers below
            // resolve them by the keys ReSpinStart and ReSpinStop.
            builder.RegisterType<Slot451ReSpinSlotStartActionProvider>()
                .Named<ISlotActionProvider>(ActionProviders.ReSpinStart)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot451ReSpinSlotStopActionProvider>()
                .Named<ISlotActionProvider>(ActionProviders.ReSpinStop)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();

            // The helper order does not affect resolution: the composite lambda below resolves
            // SharedSlotEventStream when the worker is built, not when this method runs, and the
            // helpers register distinct services.
            RegisterReSpinPopups(builder);

            RegisterWorkers(builder);

            RegisterRespinCounter(builder);

            RegisterRespinStickyCoins(builder);

            // One tally controller per lifetime scope, shared by all its consumers in that scope.
            builder.RegisterType<Slot451TallyController>()
                .InstancePerLifetimeScope();
        }

        private void RegisterRespinStickyCoins(ContainerBuilder builder)
        {
            // One reel state controller per scope, so every respins component resolving it in a
            // scope gets the same instance.
            builder.RegisterType<Slot451ReSpinReelStateController>()
                .InstancePerLifetimeScope();
        }

        private void RegisterRespinCounter(ContainerBuilder builder)
        {
            // Exposed only as ICustomReSpinsIndicatorController, so consumers must ask for the
            // interface, not the concrete type.
            builder.RegisterType<Slot451CustomReSpinsIndicatorController>()
                .As<ICustomReSpinsIndicatorController>()
                .InstancePerLifetimeScope();
        }

        private void RegisterReSpinPopups(ContainerBuilder builder)
        {
            builder.RegisterModule<ReSpinPopupsCommonModule>();
            // The start and end popup modules are both built with SingleThirdPartyProvider, so
            // both popups use the same closing structure.
            builder.RegisterModule(new SingleStructureReSpinsStartPopupModule(
                Shared.Popups.PopupClosingStructureType.SingleThirdPartyProvider));
            builder.RegisterModule(new SingleStructureReSpinsEndPopupModule(
                Shared.Popups.PopupClosingStructureType.SingleThirdPartyProvider));
            builder.RegisterType<Slot451EndReSpinsPopupDataProvider>()
                .As<IEndReSpinsPopupDataProvider>()
                .InstancePerLifetimeScope();

            // Registered as its own concrete type per lifetime scope, so the exception-logging
            // composite below writes to the same event stream instance as anything else in the
            // scope.
            builder.RegisterType<SharedSlotEventStream>()
                .InstancePerLifetimeScope();

        }

        private void RegisterWorkers(ContainerBuilder builder)
        {
            // Respins
            builder.RegisterType<Slot451BeginReSpinsWorker>()
                .Named<IWorker>(Workers.BeginReSpins)
                .InstancePerLifetimeScope();

           // The composite is built by hand from three named workers in this order: footer to
           // BusyStop, win lines, then BeginReSpins. ResolveNamed throws when no worker has a
           // given name, so workers must be registered under exactly
           // "Footer_UpdateState_ToBusyStop" and "WinLinesWorker".
           builder.Register<CompositeSeriesWorkerWithEventStreamExceptionLogger>(
                    c =>
                        new CompositeSeriesWorkerWithEventStreamExceptionLogger(c.Resolve<SharedSlotEventStream>(),
                            c.Resolve<IMachineOpenPopupManager>(),
                            c.Resolve<Slots.Common.IEventAggregator>(),
                            c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                            c.ResolveNamed<IWorker>("WinLinesWorker"),
                            c.ResolveNamed<IWorker>(Workers.BeginReSpins)))
                .Named<IWorker>(Workers.CompositeBeginReSpins)
                .InstancePerLifetimeScope();

            // Start composite: the footer is set to BusySpin before the worker that runs the
            // respin start action.
            builder.Register<CompositeSeriesWorker>(
                    c =>
                        new CompositeSeriesWorker(
                            c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                            c.ResolveNamed<IWorker>(Workers.ReSpinStartSpin)))
                .Named<IWorker>(Workers.CompositeReSpinStartSpin)
                .InstancePerLifetimeScope();

            // The stop composite sets the footer to BusyStop first; reordering the workers
            // changes what the player sees.
            builder.Register<CompositeSeriesWorker>(
                    c =>
                        new CompositeSeriesWorker(
                            c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                            c.ResolveNamed<IWorker>(Workers.ReSpinStopSpin)))
                .Named<IWorker>(Workers.CompositeReSpinStopSpin)
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot451ReSpinsRecoveryWorker>()
                .Named<IWorker>(Workers.ReSpinsRecovery)
                .InstancePerLifetimeScope();

            // This controller and the one for ExtraWin to BeginRespins take the same
            // CompositeBeginReSpins worker, the same instance within a scope, so respins begin the
            // same way whether entered from Stop directly or after an extra win.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeBeginReSpins))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<StopToBeginRespins<ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse>>("Stop", "BeginRespins")))
                .InstancePerLifetimeScope();

             // The Stop to ExtraWin transition runs only the worker named "UpdateFooterWorker";
             // its TransitionIndex uses StopToBeginReSpinsExtraWin with SpinResponse as the
             // response type.
             builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.UpdateFooterWorker))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<StopToBeginReSpinsExtraWin<ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse>>("Stop", "ExtraWin")))
                .InstancePerLifetimeScope();

            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeBeginReSpins))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<StopToBeginRespins<ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse>>("ExtraWin", "BeginRespins")))
                .InstancePerLifetimeScope();

            // The state names "RespinsRecovery" and "EndOfRespins" are plain strings, separate
            // from the worker keys, and differ from them in case ("Respins" against "ReSpins"), so
            // the Workers constants cannot stand in for them.
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.ReSpinsRecovery))
                .WithParameter(new TypedParameter(typeof(string), "RespinsRecovery"))
                .InstancePerLifetimeScope();

            // Respin STOP
            builder.RegisterType<Slot451ReSpinStopWorker>()
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>(ActionProviders.ReSpinStop))
                .Named<IWorker>(Workers.ReSpinStopSpin)
                .InstancePerLifetimeScope();

            // Respin START
            builder.RegisterType<SlotActionWorker>()
                .WithParameter(ResolvedParameter.ForNamed<ISlotActionProvider>(ActionProviders.ReSpinStart))
                .Named<IWorker>(Workers.ReSpinStartSpin)
                .InstancePerLifetimeScope();

            // Inner loop
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStartSpin))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<RespinsToMakeRequest>("Respins", "MakeRequest")));

            // Two controllers share the MakeRequest to Stop pair and the same stop composite; they
            // differ only in transition type, MakeRequestToStopRespins here and
            // MakeRequestToEndRespins next, so the index tells them apart by type.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStopSpin))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<MakeRequestToStopRespins<ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse>>("MakeRequest", "Stop")));

            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStopSpin))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<MakeRequestToEndRespins<ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse>>("MakeRequest", "Stop")));

            // End of ReSpins
            builder.RegisterType<Slot451EndOfReSpinsWorker>()
                .Named<IWorker>(Workers.EndOfReSpins)
                .InstancePerLifetimeScope();

            // EndOfReSpins is bound to the state EndOfRespins through WorkerStateMachineController
            // rather than to a transition.
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.EndOfReSpins))
                .WithParameter(new TypedParameter(typeof(string), "EndOfRespins"))
                .InstancePerLifetimeScope();
        }


        /// <summary>
        /// Keys for the named action providers; nameof makes each key equal to its member name, for
        /// example ReSpinStop is the string "ReSpinStop".
        /// </summary>
        private static class ActionProviders
        {
            public const string ReSpinStop = nameof(ReSpinStop);
            public const string ReSpinStart = nameof(ReSpinStart);
        }

        /// <summary>
        /// Worker keys shared by each Named registration and its ForNamed or ResolveNamed lookup,
        /// so the two sides cannot drift apart the way literal keys such as "WinLinesWorker" could.
        /// </summary>
        private static class Workers
        {
            public const string BeginReSpins = nameof(BeginReSpins);
            public const string CompositeBeginReSpins = nameof(CompositeBeginReSpins);
            public const string ReSpinsRecovery = nameof(ReSpinsRecovery);
            public const string ReSpinStartSpin = nameof(ReSpinStartSpin);
            public const string ReSpinStopSpin = nameof(ReSpinStopSpin);
            public const string ReSpins = nameof(ReSpins);
            public const string EndOfReSpins = nameof(EndOfReSpins);
            public const string CompositeReSpinStartSpin = nameof(CompositeReSpinStartSpin);
            public const string CompositeReSpinStopSpin = nameof(CompositeReSpinStopSpin);
            /// <summary>
            /// UpdateFooterWorker supplies the key resolved for the Stop to ExtraWin transition.
            /// </summary>
            public const string UpdateFooterWorker = nameof(UpdateFooterWorker);
        }
    }
}
