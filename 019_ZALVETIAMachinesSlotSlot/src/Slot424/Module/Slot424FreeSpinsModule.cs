/*
 * Sets up Slot424 free spins. It pulls in the common free-spin popup modules with their closing
 * styles, names the Slot424 begin, recovery and end workers, and composes two ordered worker
 * sequences. It then binds workers to state-machine transitions and states by string names.
 * Several worker names used here ("Footer_UpdateState_ToBusyStop", "WaitReelsStop",
 * "Footer_UpdateState_ToIdleSpin", "UpdateFooterWorker", "WinLinesWorker",
 * "SlotMakeRequestToStop") are not registered in this module. They must come from other modules in
 * the same container, or Autofac throws when the dependent component is first resolved.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.SeparatePopups;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot424.Workers;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
    public class Slot424FreeSpinsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<FreeSpinPopupsCommonModule>();
            // The start and end-with-win popups close by popup logic. The retrigger and
            // end-with-no-win popups use the ByTime_3000ms closing type.
            builder.RegisterModule(new FreeSpinSeparatePopupsStartModule(PopupClosingStructureType.ByPopupLogic_Default, true));
            builder.RegisterModule(new FreeSpinSeparatePopupsReTriggerModule(PopupClosingStructureType.ByTime_3000ms));
            builder.RegisterModule(new FreeSpinSeparatePopupsEndWinModule(PopupClosingStructureType.ByPopupLogic_Default));
            builder.RegisterModule(new FreeSpinSeparatePopupsEndNoWinModule(PopupClosingStructureType.ByTime_3000ms));
            builder.RegisterModule(new CustomFreeSpinsIndicatorModule());
            
            // These names are keys for later lookups. "EndOfFreeSpins" is part of
            // CompositeEndFreeSpin and is also the state name below, and "FreeSpinRecovery" drives
            // the recovery state controller.
            builder.RegisterType<Slot424BeginFreeSpinsWorker>().Named<IWorker>("BeginFreeSpin").InstancePerLifetimeScope();
            builder.RegisterType<Slot424FsRecoveryWorker>().Named<IWorker>("FreeSpinRecovery").InstancePerLifetimeScope();
            builder.RegisterType<Slot424EndFreeSpinsWorker>().Named<IWorker>("EndOfFreeSpins").InstancePerLifetimeScope();

            // The workers are passed in this order: footer to busy, wait for the reels, footer to
            // idle, footer update, then win lines. Reordering the arguments changes the sequence
            // handed to CompositeSeriesWorker.
            builder.Register(context => new CompositeSeriesWorker(
                    context.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                    context.ResolveNamed<IWorker>("WaitReelsStop"),
                    context.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"),
                    context.ResolveNamed<IWorker>("UpdateFooterWorker"),
                    context.ResolveNamed<IWorker>("WinLinesWorker")
                ))
                .Named<IWorker>("CompositeFreeSpinSlotStop")
                .InstancePerLifetimeScope();
            
            // Unlike the slot-stop composite, this sequence has no reel wait. It runs the
            // end-of-free-spins worker after the win lines and sets the footer to idle last.
            builder.Register(context => new CompositeSeriesWorker(
                    context.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                    context.ResolveNamed<IWorker>("UpdateFooterWorker"),
                    context.ResolveNamed<IWorker>("WinLinesWorker"),
                    context.ResolveNamed<IWorker>("EndOfFreeSpins"),
                    context.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin")
                ))
                .Named<IWorker>("CompositeEndFreeSpin")
                .InstancePerLifetimeScope();
            
            // Each WorkerTransitionController registration adds another ITransitionController,
            // keyed by a TransitionIndex built from a transition type and its from and to state
            // names. Resolving IEnumerable<ITransitionController> returns all of them, while a
            // single resolve returns only the last one registered.
            builder.RegisterType<WorkerTransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("SlotMakeRequestToStop"))
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopFreeSpin<SpinResponse>>("MakeRequest", "Stop")));
            
            // Both this transition and the one below run the worker named
            // "CompositeFreeSpinSlotStop". That worker is scoped, so the two controllers share one
            // composite instance within a scope.
            builder.RegisterType<WorkerTransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeFreeSpinSlotStop"))
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<StopToFreeSpin<SpinResponse>>("Stop", "FreeSpin")));
            
            // Reuses the StopToFreeSpin transition type but starts from "InstantWinState", so
            // leaving instant win into free spins runs the same stop sequence.
            builder.RegisterType<WorkerTransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeFreeSpinSlotStop"))
                .As<ITransitionController>()
                .InstancePerLifetimeScope()
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<StopToFreeSpin<SpinResponse>>("InstantWinState", "FreeSpin")));

            // TypedParameter.From with a string supplies the state name. The "EndOfFreeSpins"
            // state therefore runs the whole CompositeEndFreeSpin sequence.
            builder.RegisterType<WorkerStateMachineController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeEndFreeSpin"))
                .As<IStateMachineStateController>()
                .InstancePerLifetimeScope()
                .WithParameter(TypedParameter.From("EndOfFreeSpins"));
            
            // The recovery state runs the Slot424 recovery worker directly, with no composite
            // around it.
            builder.RegisterType<WorkerStateMachineController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("FreeSpinRecovery"))
                .As<IStateMachineStateController>()
                .InstancePerLifetimeScope()
                .WithParameter(TypedParameter.From("FreeSpinRecovery"));
        }
    }
}
