/*
 * Assembles the free spins flow from the shared popup modules for start, retrigger, winning end
 * and no-win end, the custom free spins indicator, and worker chains tied to the state machine.
 * Named workers are composed by lambdas into composites. Those composites are attached to
 * transitions between the MakeRequest, Stop, FreeSpin and EndOfFreeSpins states, and to the
 * EndOfFreeSpins state itself. Every worker named here must be registered under that exact name,
 * or resolving the composite that uses it fails.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.SeparatePopups;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Workers;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Module
{
    public class Slot442FreeSpinsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<FreeSpinPopupsCommonModule>();

            builder.RegisterModule(new FreeSpinSeparatePopupsStartModule(PopupClosingStructureType.TurboStart,
                false));

            builder.RegisterModule(new FreeSpinSeparatePopupsReTriggerModule());

            builder.RegisterModule(new FreeSpinSeparatePopupsEndWinModule(PopupClosingStructureType.TurboStart));

            builder.RegisterModule(new FreeSpinSeparatePopupsEndNoWinModule());

            builder.RegisterModule(new CustomFreeSpinsIndicatorModule());
            
            // Registered under the name that the end composite below resolves, which is how this
            // worker joins the EndOfFreeSpins state.
            builder.RegisterType<Slot442EndOfFreeSpinsWorker>()
                .Named<IWorker>("EndOfFreeSpinsWorker")
                .InstancePerLifetimeScope();
            
            // Stop chain for free spins, composed in this order: the random feature composite,
            // then the footer busy-spin update only when the "IsFreeSpinsEnd" condition holds,
            // then win lines and the footer update grouped in one parallel composite. The named
            // workers are resolved when this lambda runs, once per scope.
            builder.Register(c => new CompositeSequenceWorker(
                c.ResolveNamed<IWorker>("RandomFeatureCompositeWorker"),
                new SingleConditionalWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusySpin"),
                    c.Resolve<IConditionProvider>(),
                    "IsFreeSpinsEnd"),
                new CompositeParallelWorker(c.ResolveNamed<IWorker>("WinLinesWorker"),
                    c.ResolveNamed<IWorker>("UpdateFooterWorker"))))
                .Named<IWorker>("CompositeFreeSpinSlotStop")
                .InstancePerLifetimeScope();

            // Groups the slot's end worker, the average bet clearing and the end popup in one
            // parallel composite, which the state controller at the bottom attaches to
            // EndOfFreeSpins.
            builder.Register(c => new CompositeParallelWorker(
                    c.ResolveNamed<IWorker>("EndOfFreeSpinsWorker"),
                    c.ResolveNamed<IWorker>("ClearAverageBetWorker"),
                    c.ResolveNamed<IWorker>("Popup_EndFreeSpins_ShowPopup")))
                .Named<IWorker>("CompositeEndOfFreeSpinsWorker")
                .InstancePerLifetimeScope();

            // Three WorkerTransitionController registrations share the ITransitionController
            // service. A single resolve in Autofac returns the last one, while resolving the
            // collection returns all three. Each pairs a worker with a transition index; this one
            // runs the "SlotStop" worker on MakeRequest to Stop.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("SlotStop"))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<MakeRequestToStopFreeSpin<SpinResponse>>("MakeRequest", "Stop")))
                .InstancePerLifetimeScope();

            // Stop to FreeSpin and Stop to EndOfFreeSpins both run the same composite, so win
            // lines and the footer update happen whether or not free spins continue.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeFreeSpinSlotStop"))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<StopToFreeSpin<SpinResponse>>("Stop", "FreeSpin")))
                .InstancePerLifetimeScope();

            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeFreeSpinSlotStop"))
                .WithParameter(new TypedParameter(typeof(TransitionIndex),
                    TransitionIndex.FromType<StopToEndFreeSpin<SpinResponse>>("Stop", "EndOfFreeSpins")))
                .InstancePerLifetimeScope();

            // The string names the state the end composite is attached to, which is the same name
            // the previous transition targets.
            builder.RegisterType<WorkerStateMachineController>()
                .As<IStateMachineStateController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>("CompositeEndOfFreeSpinsWorker"))
                .WithParameter(new TypedParameter(typeof(string), "EndOfFreeSpins"))
                .InstancePerLifetimeScope();
        }
    }
}
