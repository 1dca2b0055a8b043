/*
 * Configures Slot455 free spins in Autofac. It pulls in the shared free-spin popup modules and
 * sets for each popup whether it closes with exit buttons or only by touch-to-skip, then adds the
 * custom free-spins indicator. A named composite stop worker is built, and workers are then
 * attached to three state-machine transitions and to the EndOfFreeSpins state. Controllers are
 * matched by TransitionIndex or state name, and their workers are looked up by name, so those
 * names must match registrations made elsewhere.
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

#nullable disable
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Module;

public class Slot455FreeSpinsModule : global::Autofac.Module
{
  protected override void Load(ContainerBuilder builder)
  {
    builder.RegisterModule<FreeSpinPopupsCommonModule>();
    builder.RegisterModule(new FreeSpinSeparatePopupsStartModule(PopupClosingStructureType.PopupsHaveExitButtons));
    builder.RegisterModule(new FreeSpinSeparatePopupsReTriggerModule(PopupClosingStructureType.OnlyMayTouchToSkipPopups));
    builder.RegisterModule(new FreeSpinSeparatePopupsEndWinModule(PopupClosingStructureType.PopupsHaveExitButtons));
    builder.RegisterModule(new FreeSpinSeparatePopupsEndNoWinModule(PopupClosingStructureType.OnlyMayTouchToSkipPopups));
    builder.RegisterModule(new CustomFreeSpinsIndicatorModule());
    // The four named workers go to CompositeSeriesWorker in this array order: footer to busy,
    // footer update, win lines, footer back to idle.
    builder.Register<CompositeSeriesWorker>(c => new CompositeSeriesWorker(new IWorker[4]
    {
      c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
      c.ResolveNamed<IWorker>("UpdateFooterWorker"),
      c.ResolveNamed<IWorker>("WinLinesWorker"),
      c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin")
    })).Named<IWorker>("CompositeFreeSpinSlotStop").InstancePerLifetimeScope();
    // Each WorkerTransitionController line adds one more ITransitionController. Autofac keeps all
    // of them for collection resolves, and a single resolve returns the last one registered.
    // MakeRequest→Stop uses the plain "SlotStop" worker, and both exits from Stop use the
    // composite worker.
    builder.RegisterType<WorkerTransitionController>().As<ITransitionController>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<IWorker>("SlotStop")).WithParameter(TypedParameter.From<TransitionIndex>(TransitionIndex.FromType<MakeRequestToStopFreeSpin<SpinResponse>>("MakeRequest", "Stop")));
    builder.RegisterType<WorkerTransitionController>().As<ITransitionController>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeFreeSpinSlotStop")).WithParameter(TypedParameter.From<TransitionIndex>(TransitionIndex.FromType<StopToFreeSpin<SpinResponse>>("Stop", "FreeSpin")));
    builder.RegisterType<WorkerTransitionController>().As<ITransitionController>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeFreeSpinSlotStop")).WithParameter(TypedParameter.From<TransitionIndex>(TransitionIndex.FromType<StopToEndFreeSpin<SpinResponse>>("Stop", "EndOfFreeSpins")));
    // The end-of-free-spins popup worker is bound to the state named EndOfFreeSpins, the same name
    // used as the target of the Stop transition above.
    builder.RegisterType<WorkerStateMachineController>().As<IStateMachineStateController>().InstancePerLifetimeScope().WithParameter(ResolvedParameter.ForNamed<IWorker>("Popup_EndFreeSpins_ShowPopup")).WithParameter(TypedParameter.From<string>("EndOfFreeSpins"));
  }
}
