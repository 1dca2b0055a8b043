/*
 * Wires this slot's free-spins feature into Autofac: it registers the start and retrigger popup
 * controllers, adds the shared end-popup, common-popup and indicator modules, and then builds
 * named worker sequences. Each sequence is given to a controller, either for a state (the
 * "Scatter" start or "EndOfFreeSpins") or for the InitGame-to-FreeSpinRecovery transition. The
 * workers are linked only by string keys, so every key passed to ResolveNamed must already be
 * registered in the container when a composite is first resolved. Load registers the popups first
 * and then calls RegisterWorkers.
 */
using Autofac;
using Autofac.Core;
using Core.Localization.Modules;
using ZALVETIA.Machines.Core.BaseGame.Core.ServicesInjector;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Machine.Start;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine.Transition;
using ZALVETIA.Machines.Core.BaseGame.ObservableInjector;
using ZALVETIA.Machines.Core.BaseGame.PackageClient.Network;
using ZALVETIA.Machines.Core.BaseGame.PackageClient.TransitionController;
using ZALVETIA.Machines.Core.BaseGame.QueryParameters;
using ZALVETIA.Machines.Core.BaseGame.ReelServices.GameContext;
using ZALVETIA.Machines.Core.ObservableInjector;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelServices.GameStateMachine.Services;
using ZALVETIA.Machines.Minigame.MinigameEngine_Builder;
using ZALVETIA.Machines.Shared.Animations.Presenters;
using ZALVETIA.Machines.Shared.Animations.Presenters.Common;
using ZALVETIA.Machines.Shared.Animations.Presenters.Exceptions;
using ZALVETIA.Machines.Shared.Animations.Workers.Special;
using ZALVETIA.Machines.Shared.Common.Modules;
using ZALVETIA.Machines.Shared.Common.Modules.Context;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.Common;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.Injector;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.SameScreen;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.SeparatePopups;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Header.Actions.Injectors;
using ZALVETIA.Machines.Shared.Slot.Footer.Worker;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot361.Popups;
using ZALVETIA.Machines.Slot.Slot.Slot361.Popups.Retrigger;
using ZALVETIA.Machines.Slot.Slot.Slot361.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot361.WorkersNew;
using Evtero.Utils.Log;
using Evtero.Utils.Ext;
using Evtero.Utils.ComponentCommon.Extensions;
using Evtero.Scene.V3.Core.SceneGraph;
using Evtero.Content;
using Evtero.Core.ServiceLocator;
using Evtero.Core.Workers;
using Evtero.Utils.Debugging.Dev;
using Evtero.Scene.V3.Iso.Common.Growups;
using Evtero.Scene.V3.Core.Component;
using Evtero.Gejs.Common.Components;
using Evtero.Scene.Common.Extensions;


namespace ZALVETIA.Machines.Slot.Slot.Slot361.Module
{
    public class Slot361FreeSpinsModule : global::Autofac.Module
    {
        /// <summary>
        /// Registration keys for the named IWorker entries below; a key used in Named and the same
        /// key used in ResolveNamed must match exactly, or resolution fails at runtime.
        /// </summary>
        static class Workers
        {
            public static string FreeSpinsEndWorker = "FreeSpinsEndWorker";
            public static string FreeSpinsEndedWorker = "FreeSpinsEndedWorker";
            public static string BeginFreeSpinsWorker = "BeginFreeSpinsWorker";
            public static string FreeSpinsRecoveryWorker = "FreeSpinsRecoveryWorker";
            
            public static string ProgressionRestoreWorker = "ProgressionRestoreWorker";

            public static string BeginFreeSpinsCompositeWorker = "BeginFreeSpinsCompositeWorker";
            public static string FreeSpinsRecoveryCompositeWorker = "FreeSpinsRecoveryCompositeWorker";
            public static string EndFreeSpinsCompositeWorker = "EndFreeSpinsCompositeWorker";
        }

        /// <summary>
        /// Registers the popup controllers before the modules and workers; Autofac resolves lazily,
        /// so this order matters only when two registrations share the same service.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // ExternallyOwned stops Autofac from disposing these popup controller instances when
            // their scope ends, so whoever holds them owns their cleanup.
            builder.RegisterType<Slot361FreeSpinsStartPopupAutoCloseWithButtonController>().ExternallyOwned();
            // Registered only as its concrete type, so the decorator below can take it without it
            // also being offered as IFreeSpinStartPopupController.
            builder.RegisterType<Slot361FreeSpinsStartAutoCloseWithButtonController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot361FreeSpinsReTriggerAutoClosePopupController>().ExternallyOwned();
            // Exposed through the interface so that the decorator can resolve it by interface;
            // there is one instance per lifetime scope.
            builder.RegisterType<Slot361FreeSpinsReTriggerAutoCloseController>().As<IFreeSpinReTriggerPopupController>().InstancePerLifetimeScope();

            // Both end-popup modules get TouchClose, so the win and no-win end popups use the same
            // closing structure.
            builder.RegisterModule(new FreeSpinSeparatePopupsEndWinModule(PopupClosingStructureType.TouchClose));
            builder.RegisterModule(new FreeSpinSeparatePopupsEndNoWinModule(PopupClosingStructureType.TouchClose));
            // Builds the only IFreeSpinStartPopupController registered here, a decorator over a
            // condition provider, the retrigger controller and the concrete start controller. All
            // three are resolved from the same scope as the decorator.
            builder.Register(c =>
                {
                    return new FreeSpinsStartReTriggerPopupControllerDecorator(
                        c.Resolve<Core.Conditions.IConditionProvider>(),
                        c.Resolve<IFreeSpinReTriggerPopupController>(),
                        c.Resolve<Slot361FreeSpinsStartAutoCloseWithButtonController>()
                        );
                })
                .As<IFreeSpinStartPopupController>()
                .InstancePerLifetimeScope();
            // Shared free-spins popup registrations that the controllers above are combined with.
            builder.RegisterModule<FreeSpinPopupsCommonModule>();

            builder.RegisterModule(new CustomFreeSpinsIndicatorModule());
            RegisterWorkers(builder);
        }
        
        /// <summary>
        /// Every composite here is a lambda registration, so its named parts are looked up only
        /// when the composite itself is first resolved in a scope.
        /// </summary>
        private void RegisterWorkers(ContainerBuilder builder)
        {
            builder.RegisterType<Slot361BeginFreeSpinsWorker>().Named<IWorker>(Workers.BeginFreeSpinsWorker)
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot361FreeSpinsRecoveryWorker>().Named<IWorker>(Workers.FreeSpinsRecoveryWorker)
                .InstancePerLifetimeScope();

            // Start sequence, with parts passed in this order: footer to busy-spin, trigger popup,
            // indicator show, then this slot's begin worker.
            builder.Register(c =>
                {
                    return new CompositeSequenceWorker(
                        c.Resolve<FooterToBusySpinWorker>(),
                        c.ResolveNamed<IWorker>("Popup_TriggerFreeSpins_ShowPopup"),
                        c.ResolveNamed<IWorker>("Indicator_Show"),
                        c.ResolveNamed<IWorker>(Workers.BeginFreeSpinsWorker)
                    );
                })
                .Named<IWorker>(Workers.BeginFreeSpinsCompositeWorker)
                .InstancePerLifetimeScope();
            // Binds the start composite to the "Scatter" state; the string TypedParameter fills
            // the controller's string constructor argument. Because the end controller below is
            // also registered as IStateMachineStateController, resolving that service singly
            // yields the later registration, while resolving IEnumerable yields both.
            builder.RegisterType<WorkerStateMachineController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.BeginFreeSpinsCompositeWorker))
                .WithParameter(new TypedParameter(typeof(string), "Scatter"))
                .As<IStateMachineStateController>()
                .InstancePerLifetimeScope();

            // Recovery sequence has no trigger popup and uses "Indicator_Restore" instead of
            // "Indicator_Show", so a resumed session goes straight to restoring the indicator.
            builder.Register(c =>
                {
                    return new CompositeSequenceWorker(
                        c.Resolve<FooterToBusySpinWorker>(),
                        c.ResolveNamed<IWorker>("Indicator_Restore"),
                        c.ResolveNamed<IWorker>(Workers.FreeSpinsRecoveryWorker)
                    );
                })
                .Named<IWorker>(Workers.FreeSpinsRecoveryCompositeWorker)
                .InstancePerLifetimeScope();
            // Runs the recovery composite on the InitToFreeSpinRecovery transition, keyed by the
            // "InitGame" and "FreeSpinRecovery" names.
            builder.RegisterType<WorkerTransitionController>()
                .As<ITransitionController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.FreeSpinsRecoveryCompositeWorker))
                .WithParameter(TypedParameter.From(TransitionIndex.FromType<InitToFreeSpinRecovery<SpinResponse>>("InitGame", "FreeSpinRecovery")))
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot361FreeSpinsEndedWorker>().Named<IWorker>(Workers.FreeSpinsEndedWorker)
                .InstancePerLifetimeScope();

            // End sequence passes the end popup first, then this slot's ended worker.
            builder.Register(c =>
                {
                    return new CompositeSequenceWorker(
                        c.ResolveNamed<IWorker>("Popup_EndFreeSpins_ShowPopup"),
                        c.ResolveNamed<IWorker>(Workers.FreeSpinsEndedWorker)
                    );
                })
                .Named<IWorker>(Workers.EndFreeSpinsCompositeWorker)
                .InstancePerLifetimeScope();
            // Binds the end composite to the "EndOfFreeSpins" state, registered the same way as
            // the "Scatter" controller.
            builder.RegisterType<WorkerStateMachineController>()
                .WithParameter(ResolvedParameter.ForNamed<IWorker>(Workers.EndFreeSpinsCompositeWorker))
                .WithParameter(new TypedParameter(typeof(string), "EndOfFreeSpins"))
                .As<IStateMachineStateController>()
                .InstancePerLifetimeScope();
        }
    }
}
