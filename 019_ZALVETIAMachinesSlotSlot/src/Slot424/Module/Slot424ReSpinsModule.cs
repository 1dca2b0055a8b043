/*
 * An Autofac module that wires the Slot424 re-spins feature: sound-bound action providers, the
 * slot switcher, popups, the sticky icons, counter and social jackpot controllers, and the workers
 * that run on each state-machine transition. Workers are registered under string keys and then
 * composed into series workers that run their steps in order. WorkerTransitionController
 * registrations bind a composite worker to a TransitionIndex built from a transition type and its
 * from-state and to-state names. WorkerStateMachineController registrations bind a worker to a
 * string. Nearly everything is InstancePerLifetimeScope, so a worker resolved by name inside a
 * composite is the same instance other components get within that scope.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Structure.SingleStructure;
using ZALVETIA.Machines.Shared.SharedSlot.Environment;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.SkippableToken;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using ZALVETIA.Machines.Slot.Slot.Slot424.ActionProviders;
using ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Popups;
using ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot424.Features.SocialJackpot;
using ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;
using Slots.Common;
using ZALVETIA.Machines.Shared.Scene.Environments.EventStreams;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
    public class Slot424ReSpinsModule : Autofac.Module
    {
        /// <summary>
        /// Keys for the two named ISlotActionProvider registrations that the stop worker and the
        /// start action worker consume.
        /// </summary>
        private static class ActionProviders
        {
            public const string ReSpinStop = "ReSpinStop";
            public const string ReSpinStart = "ReSpinStart";
        }

        /// <summary>
        /// Keys for named IWorker registrations; a name used in ResolveNamed must match its
        /// registration exactly, or resolution throws at runtime.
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
            public const string FlyAndWaitForActionWorker = "FlyAndWaitForActionWorker";
            public const string RespinBoostWorker = "RespinBoostWorker";
        }

        protected override void Load(ContainerBuilder builder)
        {
            // ForNamed fills only the IReelSoundModel constructor parameter, using the
            // "FreeSpinsSounds" registration; Autofac autowires the other parameters as usual.
            builder.RegisterType<Slot424ReSpinSlotStartActionProvider>().Named<ISlotActionProvider>(ActionProviders.ReSpinStart)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot424ReSpinSlotStopActionProvider>().Named<ISlotActionProvider>(ActionProviders.ReSpinStop)
                .WithParameter(ResolvedParameter.ForNamed<IReelSoundModel>("FreeSpinsSounds"))
                .InstancePerLifetimeScope();

            builder.RegisterType<MultiModeSwitcherInitComponent>()
                .InstancePerLifetimeScope();

            // Listing the base class, the interface and AsSelf on one per-scope registration makes
            // all three resolve to the same switcher instance within a lifetime scope.
            builder.RegisterType<DefaultMultiModeSlotSwitcher>()
                .As<MultiModeSlotSwitcherBase>()
                .As<IMultiModeSlotSwitcher>()
                .AsSelf()
                .InstancePerLifetimeScope();

            RegisterReSpinPopups(builder);
            RegisterWorkers(builder);
            RegisterRespinCounter(builder);
            RegisterRespinStickyCoins(builder);
            RegisterSocialJackpot(builder);

            builder.RegisterType<Slot424EngineActivator>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot424ReelEngineHelper>().InstancePerLifetimeScope();

            builder.RegisterType<Slot424RespinStickyIconsHolder>().InstancePerLifetimeScope();
            builder.RegisterType<Slor424RespinIconWinController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot424RespinBoosIconsDataHolder>().InstancePerLifetimeScope();

            builder.RegisterType<SlotSkippableTokenProvider>().InstancePerLifetimeScope();
            builder.RegisterType<StickyIconController>().As<IStickyIconController>().InstancePerLifetimeScope();
        }


        private void RegisterSocialJackpot(ContainerBuilder builder)
        {
            builder.RegisterType<Slot424SocialJackpotController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot424SocialJackpotDataProvider>().InstancePerLifetimeScope();
        }

        private void RegisterRespinStickyCoins(ContainerBuilder builder)
        {
            builder.RegisterType<Slot424ReSpinReelStateController>().InstancePerLifetimeScope();
        }

        private void RegisterRespinCounter(ContainerBuilder builder)
        {
            builder.RegisterType<Slot424CustomReSpinsIndicatorController>()
                .As<ICustomReSpinsIndicatorController>()
                .InstancePerLifetimeScope();
        }

        private void RegisterReSpinPopups(ContainerBuilder builder)
        {
            builder.RegisterModule<ReSpinPopupsCommonModule>();
            // Both popup modules are built with UseContainerHolder, so the start and end re-spins
            // popups use the same closing structure.
            builder.RegisterModule(new SingleStructureReSpinsStartPopupModule(PopupClosingStructureType.UseContainerHolder));
            builder.RegisterModule(new SingleStructureReSpinsEndPopupModule(PopupClosingStructureType.UseContainerHolder));
            builder.RegisterType<Slot424EndReSpinsPopupDataProvider>().As<IEndReSpinsPopupDataProvider>().InstancePerLifetimeScope();

            // Registered per scope so the composite begin worker below and any other consumer in
            // that scope share one event stream.
            builder.RegisterType<SharedSlotEventStream>().InstancePerLifetimeScope();
        }

        private void RegisterWorkers(ContainerBuilder builder)
        {
            builder.RegisterType<Slot424BeginReSpinsWorker>()
                .Named<IWorker>(Workers.BeginReSpins).InstancePerLifetimeScope();

            // Runs its workers in series when re-spins are triggered: switch the footer to
            // busy-stop, update the footer, show win lines, run the fly-and-wait worker only if
            // the "NoInstantWinTriggered" condition holds, and only then begin the re-spins.
            // BeginReSpins is last, so the win presentation finishes before the feature starts. If
            // any of these names lacks a registration, resolving the composite throws.
            builder.Register(c => new CompositeSeriesWorkerWithEventStreamExceptionLogger(
                    c.Resolve<SharedSlotEventStream>(),
                    c.Resolve<IMachineOpenPopupManager>(),
                    c.Resolve<IEventAggregator>(),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                    c.ResolveNamed<IWorker>(Workers.UpdateFooterWorker),
                    c.ResolveNamed<IWorker>("WinLinesWorker"),
                    new SingleConditionalWorker(c.ResolveNamed<IWorker>(Workers.FlyAndWaitForActionWorker),
                        c.Resolve<ZALVETIA.Machines.Core.Conditions.IConditionProvider>(), "NoInstantWinTriggered"),
                    c.ResolveNamed<IWorker>(Workers.BeginReSpins)))
                .Named<IWorker>(Workers.CompositeBeginReSpins).InstancePerLifetimeScope();

            // Start-of-re-spin sequence: footer to busy-spin, then the boost worker, then the
            // start-spin action, so the boost is applied before the reels start.
            builder.Register(c => new CompositeSeriesWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    c.ResolveNamed<IWorker>(Workers.RespinBoostWorker),
                    c.ResolveNamed<IWorker>(Workers.ReSpinStartSpin)))
                .Named<IWorker>(Workers.CompositeReSpinStartSpin).InstancePerLifetimeScope();

            // Stop sequence: footer to busy-stop before the stop-spin worker.
            builder.Register(c => new CompositeSeriesWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                    c.ResolveNamed<IWorker>(Workers.ReSpinStopSpin)))
                .Named<IWorker>(Workers.CompositeReSpinStopSpin).InstancePerLifetimeScope();

            builder.RegisterType<Slot424ReSpinsRecoveryWorker>()
                .Named<IWorker> (Workers.ReSpinsRecovery).InstancePerLifetimeScope();

            builder.RegisterType<Slot424ReSpinsBoostWorker>()
                .Named<IWorker> (Workers.RespinBoostWorker).InstancePerLifetimeScope();

            builder.RegisterType<Slot424AfterStopSpinWorker>()
                .Named<IWorker> (Workers.AfterStopSpinWorker).InstancePerLifetimeScope();

            // Each WorkerTransitionController receives two parameters: the IWorker from the named
            // registration, and a TransitionIndex built from the transition type plus the
            // from-state and to-state names. This one runs the composite begin sequence on the
            // Stop to BeginRespins transition.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeBeginReSpins))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<StopToBeginRespins<SpinResponse>>("Stop", "BeginRespins")))
                .InstancePerLifetimeScope();

            // On the Stop to ExtraWin transition only the footer update runs; the begin sequence
            // waits for the ExtraWin to BeginRespins transition below.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.UpdateFooterWorker))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.ExtraWin.StopToBeginReSpinsExtraWin<SpinResponse>>(
                        "Stop", "ExtraWin")))
                .InstancePerLifetimeScope();

            // Reuses the same composite begin worker, so entering re-spins from ExtraWin runs the
            // same footer, win-line and fly-and-wait steps as entering from Stop.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeBeginReSpins))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<StopToBeginRespins<SpinResponse>>("ExtraWin", "BeginRespins")))
                .InstancePerLifetimeScope();

            // TypedParameter passes "RespinsRecovery" to the constructor parameter of type string,
            // pairing that value with the recovery worker.
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.ReSpinsRecovery))
                .WithParameter(new TypedParameter(typeof(string), "RespinsRecovery"))
                .InstancePerLifetimeScope();

            // The stop worker receives the ReSpinStop action provider, which is built with the
            // free-spins sound model.
            builder.RegisterType<Slot424ReSpinStopWorker>()
                .Named<IWorker> (Workers.ReSpinStopSpin).WithParameter(
                    ResolvedParameter.ForNamed<ISlotActionProvider>(ActionProviders.ReSpinStop)).InstancePerLifetimeScope();

            // A generic SlotActionWorker performs the start action; which action it runs depends
            // only on the ReSpinStart provider passed in here.
            builder.RegisterType<SlotActionWorker>().Named<IWorker>(Workers.ReSpinStartSpin).WithParameter(
                ResolvedParameter.ForNamed<ISlotActionProvider>(ActionProviders.ReSpinStart)).InstancePerLifetimeScope();

            // InstancePerLifetimeScope is called before WithParameter here; the order of these
            // fluent calls does not change the registration. This binds the start-spin composite
            // to Respins to MakeRequest.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>().InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStartSpin))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<RespinsToMakeRequest>("Respins", "MakeRequest")));

            // Two transition types share the same MakeRequest and Stop state names; this one
            // continues re-spins and runs the stop composite.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>().InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStopSpin))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<MakeRequestToStopRespins<SpinResponse>>("MakeRequest", "Stop")));

            // The ending transition runs the same stop composite, so the reels stop the same way
            // whether re-spins continue or end.
            builder.RegisterType<WorkerTransitionController>().As<ITransitionController>().InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.CompositeReSpinStopSpin))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<MakeRequestToEndRespins<SpinResponse>>("MakeRequest", "Stop")));

            builder.RegisterType<Slot424EndOfReSpinsWorker>().Named<IWorker>(Workers.EndOfReSpins).InstancePerLifetimeScope();

            // The "EndOfRespins" string is paired with the end-of-re-spins worker in the same way
            // the recovery controller above is paired with its worker.
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.EndOfReSpins))
                .WithParameter(new TypedParameter(typeof(string), "EndOfRespins"))
                .InstancePerLifetimeScope();
        }
    }
}
