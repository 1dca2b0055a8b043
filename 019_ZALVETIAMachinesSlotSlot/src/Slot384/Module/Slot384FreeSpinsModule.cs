/*
 * Builds the Slot384 free-spin popup flow from shared popup modules and game-specific controllers.
 * The start, end-with-win and end-without-win popups come from separate-popup modules configured
 * with the Block closing structure. The start popup is routed through a decorator that combines a
 * condition provider, the retrigger popup controller and the Slot384 start-selection controller. A
 * worker state machine controller runs a named show-popup worker.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.Common;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.SeparatePopups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.SeparatePopups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Structures.SeparatePopups.ReTrigger;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.StateMachine;
using ZALVETIA.Machines.Slot.Slot.Slot384.FreeSpins;
using CustomFreeSpinIndicatorModule = ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator.CustomFreeSpinsIndicatorModule;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Module
{
    public class Slot384FreeSpinsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<FreeSpinPopupsCommonModule>();
            builder.RegisterModule(
                new FreeSpinSeparatePopupsStartModule(PopupClosingStructureType.Block)
            );
            // ExternallyOwned means Autofac does not dispose these popup controller instances when
            // the scope ends.
            builder.RegisterType<SeparatePopupsFreeSpinsReTriggerAutoCloseWithButtonPopupController>().ExternallyOwned();
            // Exposed as itself so the decorator below can resolve the concrete controller.
            // Because it is scoped, the decorator and any direct consumer share one instance.
            builder.RegisterType<Slot384FreeSpinsStartSelectionController>()
                .AsSelf()
                .As<IFreeSpinStartPopupController>()
                .InstancePerLifetimeScope();
            builder.RegisterType<SeparatePopupsFreeSpinsReTriggerAutoCloseWithButtonController>()
                .As<IFreeSpinReTriggerPopupController>()
                .InstancePerLifetimeScope();
            // This is registered after the selection controller's own
            // IFreeSpinStartPopupController registration. With Autofac's last-wins default, a
            // single resolve of that interface among these registrations gets the decorator.
            builder.Register(c => new FreeSpinsStartReTriggerPopupControllerDecorator(
                    c.Resolve<IConditionProvider>(), 
                    c.Resolve<IFreeSpinReTriggerPopupController>(),
                    c.Resolve<Slot384FreeSpinsStartSelectionController>()))
                .As<IFreeSpinStartPopupController>()
                .InstancePerLifetimeScope();
            builder.RegisterModule(
                new FreeSpinSeparatePopupsEndWinModule(
                    PopupClosingStructureType.Block
                )
            );
            builder.RegisterModule(
                new FreeSpinSeparatePopupsEndNoWinModule(
                    PopupClosingStructureType.Block)
            );
            builder.RegisterModule(new CustomFreeSpinIndicatorModule());
            
            builder.RegisterType<Slot384SeparatePopupsFreeSpinsSelectorPopupController>().ExternallyOwned();
            // The named parameter fills the IWorker argument with the worker registered under that
            // key. TypedParameter.From supplies the string "Scatter" to a string-typed constructor
            // parameter.
            builder.RegisterType<WorkerStateMachineController>()
                .WithParameter(
                    ResolvedParameter.ForNamed<Shared.Slot.WorkersInfra.Workers.IWorker>("Popup_TriggerFreeSpins_ShowPopup"))
                .WithParameter(
                    TypedParameter.From("Scatter")
                )
                .As<IStateMachineStateController>()
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot384CustomFreeSpinsIndicatorController>().As<ICustomFreeSpinsIndicatorController>().InstancePerLifetimeScope();
        }
    }
}
