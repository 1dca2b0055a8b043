/*
 * Configures Slot450 free spins in Autofac: the shared popup modules, the Slot450 start popup
 * controllers, and the worker pipelines that run on free spin transitions of the game state
 * machine. A decorator puts the wheel-triggered and regular start popup controllers behind
 * IFreeSpinStartPopupController. The two named composite workers built here are bound by name to
 * WorkerTransitionController registrations, each keyed by a TransitionIndex of source and target
 * state. A WorkerStateMachineController binds a worker to the EndOfFreeSpins state in the same
 * way.
 */
using Autofac;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.SeparatePopups;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Module
{
    public class Slot450FreeSpinsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Each popup phase gets its own closing structure. Start and end-with-win use Changed,
            // while retrigger and end-without-win use WinOrNoWinDelayed.
            builder.RegisterModule<FreeSpinPopupsCommonModule>();
            builder.RegisterModule(new FreeSpinSeparatePopupsStartModule(PopupClosingStructureType.Changed, true));
            builder.RegisterModule(
                new FreeSpinSeparatePopupsReTriggerModule(PopupClosingStructureType.WinOrNoWinDelayed));
            builder.RegisterModule(new FreeSpinSeparatePopupsEndWinModule(PopupClosingStructureType.Changed));
            builder.RegisterModule(new FreeSpinSeparatePopupsEndNoWinModule(PopupClosingStructureType.WinOrNoWinDelayed));
            builder.RegisterModule<CustomFreeSpinsIndicatorModule>();
            
            // ExternallyOwned with Autofac's default per-dependency lifetime means every resolve
            // builds a new controller, and the container never disposes it.
            builder.RegisterType<Slot450FreeSpinsTriggerAutoCloseWithButtonController>().As<ISlot450FreeSpinStartPopupController>().ExternallyOwned();
            builder.RegisterType<Slot450Slot450WheelTriggerFreeSpinsAutoCloseWithButtonController>().As<ISlot450WheelFreeSpinStartPopupController>().ExternallyOwned();
            
            // The concrete popup controllers and the data provider are registered by type only, so
            // they are also new per resolve and not disposed by the container.
            builder.RegisterType<Slot450FreeSpinsTriggerPopupController>().ExternallyOwned();
            builder.RegisterType<Slot450WheelTriggerFreeSpinsPopupController>().ExternallyOwned();
            builder.RegisterType<Slot450StartFreeSpinsPopupDataProvider>().ExternallyOwned();

            // A delegate builds the decorator so that it explicitly receives both start popup
            // controllers and the spin response provider. Because the decorator lives per lifetime
            // scope, the two controller instances it resolves stay with it for that scope.
            builder.Register(c => new Slot450FreeSpinsTriggerPopupControllerDecorator(
                    c.Resolve<ISlot450WheelFreeSpinStartPopupController>(),
                    c.Resolve<ISlot450FreeSpinStartPopupController>(),
                    c.Resolve<IResponseProvider<Slot450MaasSpinModel>>()))
                .As<IFreeSpinStartPopupController>()
                .InstancePerLifetimeScope();
            
            // The workers are passed in order, and WinLinesWorker and UpdateFooterWorker are
            // grouped in a CompositeParallelWorker as the final step. Each named worker is
            // resolved when this composite is built.
            builder.Register(c => new CompositeSeriesWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                    c.ResolveNamed<IWorker>("FramesUpdateWorker"),
                    c.ResolveNamed<IWorker>("CoinsWorker"),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"),
                    new CompositeParallelWorker(
                        c.ResolveNamed<IWorker>("WinLinesWorker"),
                        c.ResolveNamed<IWorker>("UpdateFooterWorker"))))
                .Named<IWorker>("CompositeFreeSpinSlotStop")
                .InstancePerLifetimeScope();

            // This is the same pipeline as CompositeFreeSpinSlotStop, with
            // SuperWheelMeterInitWorker inserted after CoinsWorker; it is bound to the Stop to
            // EndOfFreeSpins transition below.
            builder.Register(c => new CompositeSeriesWorker(
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToBusyStop"),
                    c.ResolveNamed<IWorker>("FramesUpdateWorker"),
                    c.ResolveNamed<IWorker>("CoinsWorker"),
                    c.ResolveNamed<IWorker>("SuperWheelMeterInitWorker"),
                    c.ResolveNamed<IWorker>("Footer_UpdateState_ToIdleSpin"),
                    new CompositeParallelWorker(
                        c.ResolveNamed<IWorker>("WinLinesWorker"),
                        c.ResolveNamed<IWorker>("UpdateFooterWorker"))))
                .Named<IWorker>("CompositeEndOfFreeSpin")
                .InstancePerLifetimeScope();


            // All three WorkerTransitionController registrations share ITransitionController, so a
            // consumer of the whole collection gets each of them. The TransitionIndex, built from
            // the transition type and its from and to state names, ties this one to MakeRequest to
            // Stop.
            builder.RegisterType<WorkerTransitionController>()
                .WithParameter(Autofac.Core.ResolvedParameter.ForNamed<IWorker>("CompositeSlotStopFreeSpin"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<MakeRequestToStopFreeSpin<SpinResponse>>("MakeRequest", "Stop"))
                )
                .As<ITransitionController>()
                .InstancePerLifetimeScope();
            
            // The Stop to FreeSpin transition runs the CompositeFreeSpinSlotStop pipeline from
            // above.
            builder.RegisterType<WorkerTransitionController>()
                .WithParameter(Autofac.Core.ResolvedParameter.ForNamed<IWorker>("CompositeFreeSpinSlotStop"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<StopToFreeSpin<SpinResponse>>("Stop", "FreeSpin"))
                )
                .As<ITransitionController>()
                .InstancePerLifetimeScope();

            // The Stop to EndOfFreeSpins transition runs CompositeEndOfFreeSpin instead, which
            // adds the super wheel meter step.
            builder.RegisterType<WorkerTransitionController>()
                .WithParameter(Autofac.Core.ResolvedParameter.ForNamed<IWorker>("CompositeEndOfFreeSpin"))
                .WithParameter(
                    TypedParameter.From(TransitionIndex.FromType<StopToEndFreeSpin<SpinResponse>>("Stop", "EndOfFreeSpins"))
                )
                .As<ITransitionController>()
                .InstancePerLifetimeScope();
            
            // The string parameter names the EndOfFreeSpins state that this controller binds to
            // FreeSpinEndWorker.
            builder.RegisterType<WorkerStateMachineController>()
                .WithParameter(Autofac.Core.ResolvedParameter.ForNamed<IWorker>("FreeSpinEndWorker"))
                .WithParameter(TypedParameter.From("EndOfFreeSpins"))
                .As<IStateMachineStateController>()
                .InstancePerLifetimeScope();
        }
    }
}
