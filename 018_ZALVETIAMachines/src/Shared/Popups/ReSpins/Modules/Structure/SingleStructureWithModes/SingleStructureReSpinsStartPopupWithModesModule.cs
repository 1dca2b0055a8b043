/*
 * Registers the re-spins start popup controllers for one closing behaviour, chosen by the value
 * passed to the constructor. The constructor maps each closing structure type to a registration
 * method, and Load runs only the mapped one. Each registration method registers one
 * closing-specific controller and a generic start controller typed on it, exposed as
 * IReSpinsStartPopupController.
 */
using System;
using System.Collections.Generic;
using Autofac;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers.SingleStructure;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SingleStructureWithModes;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Structure.SingleStructureWithModes;

public class SingleStructureReSpinsStartPopupWithModesModule : Module
{
    /// <summary>
    /// Fixed at construction, so one module instance always registers the same closing structure.
    /// </summary>
    private readonly PopupClosingStructureType _closingStructureType;

    private readonly IDictionary<PopupClosingStructureType, Action<ContainerBuilder>> _closingStructuresRegistrationMapping;

    public SingleStructureReSpinsStartPopupWithModesModule(PopupClosingStructureType closingStructureType)
    {
        _closingStructureType = closingStructureType;
        // A closing type missing from this map makes the indexer in Load throw
        // KeyNotFoundException when the container is built.
        _closingStructuresRegistrationMapping = new Dictionary<PopupClosingStructureType, Action<ContainerBuilder>>
        {
            { PopupClosingStructureType.ButtonClose, RegisterButtonCloseStructure },
            { PopupClosingStructureType.AutoClose, RegisterAutoCloseStructure },
            { PopupClosingStructureType.AutoCloseWithButton, RegisterAutoButtonCloseStructure },
            // Where the machine uses no closing structure (Slot409's re-spins), the popup closes by itself.
            { PopupClosingStructureType.NotUsed, RegisterAutoCloseStructure }
        };
    }

    protected override void Load(ContainerBuilder builder)
    {
        // Exactly one registration method runs, so a single IReSpinsStartPopupController
        // implementation is registered per module.
        _closingStructuresRegistrationMapping[_closingStructureType]
            .Invoke(builder);
    }

    private void RegisterButtonCloseStructure(ContainerBuilder builder)
    {
        // ExternallyOwned means Autofac will not dispose this controller when its scope ends.
        builder.RegisterType<SingleStructureReSpinsStartPopupButtonCloseControllerWithModes>()
            .ExternallyOwned();

        // One wrapper instance is shared per lifetime scope, and its generic argument pins which
        // closing controller it works with.
        builder.RegisterType<SingleStructureReSpinsStartController<SingleStructureReSpinsStartPopupButtonCloseControllerWithModes>>()
            .As<IReSpinsStartPopupController>()
            .InstancePerLifetimeScope();
    }

    private void RegisterAutoCloseStructure(ContainerBuilder builder)
    {
        // Same pattern as the button-close case, with the auto-close controller.
        builder.RegisterType<SingleStructureReSpinsStartPopupAutoCloseControllerWithModes>()
            .ExternallyOwned();

        builder.RegisterType<SingleStructureReSpinsStartController<SingleStructureReSpinsStartPopupAutoCloseControllerWithModes>>()
            .As<IReSpinsStartPopupController>()
            .InstancePerLifetimeScope();
    }

    private void RegisterAutoButtonCloseStructure(ContainerBuilder builder)
    {
        // Same pattern again, with the controller that combines auto-close and a close button.
        builder.RegisterType<SingleStructureReSpinsStartPopupAutoButtonCloseControllerWithModes>()
            .ExternallyOwned();

        builder.RegisterType<SingleStructureReSpinsStartController<SingleStructureReSpinsStartPopupAutoButtonCloseControllerWithModes>>()
            .As<IReSpinsStartPopupController>()
            .InstancePerLifetimeScope();
    }
}
