/*
 * Wires the free-spins flow of this slot into Autofac: shared popup modules, the start and
 * retrigger popup controllers, the indicator, and workers bound to state-machine transitions and
 * states. Workers are linked through the name keys in the nested Workers class. The indicator
 * worker is resolved by name into both the start and the recovery composites, ahead of the worker
 * specific to each path. Two WorkerStateMachineController registrations, one for "Scatter" and one
 * for "EndOfFreeSpins", share IStateMachineStateController. Two WorkerTransitionController
 * registrations share ITransitionController in the same way. Resolving either service singly
 * yields only the last registration, while resolving it as a collection yields all of them.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.SeparatePopups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.SeparatePopups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Structures.SeparatePopups.ReTrigger;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Structures.SeparatePopups.Start;
using ZALVETIA.Machines.Shared.Popups.PopupsInfra.Modules;
using ZALVETIA.Machines.Core.Reflection;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Popup;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot340.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot340.FreeSpins.Popup;
using ZALVETIA.Machines.Slot.Slot.Slot340.FreeSpins.Workers;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot340.Modules
{
    /// <summary>
    /// The nested Workers class holds only constants and is never instantiated, so the unused-type
    /// warning is suppressed.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedType.Local")]
    public class Slot340FreeSpinsModule : Module
    {
        /// <summary>
        /// Name keys must match exactly between Named&lt;IWorker&gt; and ResolveNamed, or
        /// resolution throws at runtime.
        /// </summary>
        private class Workers
        {
            public const string StartFreeSpins = "StartFreeSpins";
            public const string EndFreeSpins = "EndFreeSpins";
            public const string FreeSpinsRecovery = "FreeSpinsRecovery";
            /// <summary>
            /// Used by both the start and recovery composites; being per lifetime scope, both
            /// composites in one scope share a single indicator instance.
            /// </summary>
            public const string FreeSpinsIndicatorWorker = "FreeSpinsIndicatorWorker";
            public const string CompositeEndFreeSpinsWorker = "CompositeEndFreeSpinsWorker";
        }
        
        protected override void Load(ContainerBuilder builder)
        {
            // Call order here does not affect wiring, because the lambdas resolve dependencies
            // only when a component is first requested after the container is built.
            RegisterFreeSpinPopups(builder);
            RegisterFreeSpinRetrigger(builder);
            RegisterFreeSpinsIndicator(builder);
            RegisterWorkers(builder);
            builder.RegisterType<Slot340FreeSpinsTransitionController>().InstancePerLifetimeScope();
        }

        private void RegisterFreeSpinPopups(ContainerBuilder builder)
        {
            builder.RegisterModule(new FreeSpinSeparatePopupsStartModule(PopupClosingStructureType.AutoDelayClose, false));
            builder.RegisterModule(new FreeSpinSeparatePopupsEndWinModule(PopupClosingStructureType.AutoDelayClose));
            builder.RegisterModule(new FreeSpinSeparatePopupsEndNoWinModule());
            builder.RegisterModule<FreeSpinPopupsCommonModule>();
            // State controller for "Scatter" that runs the worker named
            // "Popup_TriggerFreeSpins_ShowPopup"; construction fails if no IWorker carries that
            // name.
            builder.RegisterType<WorkerStateMachineController>()
                   .As<IStateMachineStateController>()
                   .InstancePerLifetimeScope()
                   .WithParameter(ResolvedParameter
                                      .ForNamed<IWorker>("Popup_TriggerFreeSpins_ShowPopup"))
                   .WithParameter(TypedParameter.From("Scatter"));
        }
        
        private void RegisterFreeSpinRetrigger(ContainerBuilder builder)
        {
            // Registered as its concrete type so the decorator below can take it as a constructor
            // argument.
            builder.RegisterType<SeparatePopupsFreeSpinsStartAutoCloseWithButtonController>()
                .InstancePerLifetimeScope();
            
            // This decorator is what callers get as IFreeSpinStartPopupController. It takes the
            // retrigger controller through its interface, so it receives the
            // Slot340FreeSpinsReTriggerController registered below.
            builder.Register(c => new Slot340FreeSpinsStartReTriggerPopupControllerDecorator(
                                 c.Resolve<IConditionProvider>(),
                                 c.Resolve<IFreeSpinReTriggerPopupController>(),
                                 c.Resolve<SeparatePopupsFreeSpinsStartAutoCloseWithButtonController>(),
                                 c.Resolve<Slot340FreeSpinsTransitionController>()))
                .As<IFreeSpinStartPopupController>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot340FreeSpinsReTriggerController>()
                .As<IFreeSpinReTriggerPopupController>()
                .InstancePerLifetimeScope();
            
            // ExternallyOwned with the default per-dependency lifetime: each resolve creates a new
            // instance that the container will not dispose, so whoever resolves it owns its
            // disposal.
            builder.RegisterType<SeparatePopupsFreeSpinsReTriggerAutoClosePopupController>()
                .ExternallyOwned();
            
            builder.RegisterType<Slot340FreeSpinsReTriggerTwoScattersPopupController>()
                .ExternallyOwned();
        }
        
        private void RegisterFreeSpinsIndicator(ContainerBuilder builder)
        {
            // Named so that both composites can pick this worker out among several IWorker
            // registrations.
            builder.RegisterType<Slot340FreeSpinsIndicatorWorker>()
                   .Named<IWorker>(Workers.FreeSpinsIndicatorWorker)
                   .InstancePerLifetimeScope();

            builder.RegisterType<Slot340FreeSpinsIndicatorController>()
                   .InstancePerLifetimeScope();
        }

        private void RegisterWorkers(ContainerBuilder builder)
        {
            RegisterStartFreeSpins(builder);
            RegisterRecoveryFreeSpins(builder);
            RegisterEndFreeSpins(builder);
        }

        private void RegisterStartFreeSpins(ContainerBuilder builder)
        {
            builder.RegisterType<Slot340FreeSpinsStartWorker>()
                   .Named<IWorker>(Workers.StartFreeSpins)
                   .InstancePerLifetimeScope();
            // Builds the Scatter-to-FreeSpin transition: the indicator worker is passed before the
            // start worker into the sequence composite.
            builder.Register(c =>
            {
                var startWorker = c.ResolveNamed<IWorker>(Workers.StartFreeSpins);
                var indicatorWorker = c.ResolveNamed<IWorker>(Workers.FreeSpinsIndicatorWorker);
                return new WorkerTransitionController(
                    new CompositeSequenceWorker(indicatorWorker, startWorker),
                    c.Resolve<IStageHolder>(),
                    TransitionIndex.FromType<ScatterToFreeSpin<SpinResponse>>("Scatter",
                                                                              "FreeSpin"));
            })
                   .As<ITransitionController>()
                   .InstancePerLifetimeScope();
        }

        private void RegisterRecoveryFreeSpins(ContainerBuilder builder)
        {
            builder.RegisterType<Slot340FreeSpinsRecoveryWorker>()
                   .Named<IWorker>(Workers.FreeSpinsRecovery)
                   .InstancePerLifetimeScope();
            // Recovery mirror of the start path, used when the game starts inside free spins. The
            // transition is InitToFreeSpinRecovery from "InitGame" to "FreeSpinRecovery", and the
            // indicator worker again precedes the recovery worker.
            builder.Register(c =>
            {
                var indicatorWorker = c.ResolveNamed<IWorker>(Workers.FreeSpinsIndicatorWorker);
                var recoveryWorker = c.ResolveNamed<IWorker>(Workers.FreeSpinsRecovery);
                return new WorkerTransitionController(
                    new CompositeSequenceWorker(indicatorWorker, recoveryWorker),
                    c.Resolve<IStageHolder>(),
                    TransitionIndex.FromType<InitToFreeSpinRecovery<SpinResponse>>("InitGame",
                                                                                   "FreeSpinRecovery"));
            })
                   .As<ITransitionController>()
                   .InstancePerLifetimeScope();
        }

        private void RegisterEndFreeSpins(ContainerBuilder builder)
        {
            builder.RegisterType<Slot340FreeSpinsEndWorker>()
                   .Named<IWorker>(Workers.EndFreeSpins)
                   .InstancePerLifetimeScope();

            // Chains the end popup worker before the end worker under one name, so the state
            // controller below can take a single IWorker parameter.
            builder.Register(c => new CompositeSequenceWorker(
                                 c.ResolveNamed<IWorker>("Popup_EndFreeSpins_ShowPopup"),
                                 c.ResolveNamed<IWorker>(Workers.EndFreeSpins))
                             ).Named<IWorker>(Workers.CompositeEndFreeSpinsWorker)
                             .InstancePerLifetimeScope();
            
            // Second IStateMachineStateController, bound to "EndOfFreeSpins". It receives the
            // composite by name and does not see the two workers inside it separately.
            builder.RegisterType<WorkerStateMachineController>()
                                                 .As<IStateMachineStateController>()
                                                 .InstancePerLifetimeScope()
                                                 .WithParameter(ResolvedParameter
                                                                    .ForNamed<IWorker>(Workers.CompositeEndFreeSpinsWorker))
                                                 .WithParameter(TypedParameter.From("EndOfFreeSpins"));
        }
    }
}
