using Autofac;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Controllers.SingleStructure;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SingleStructure;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Modules.Structure.SingleStructure
{
    /// <summary>
    /// The re-spins' start popup of the single structure, closed as its structure says; a machine with a form of its
    /// own registers its start controller after this module.
    /// </summary>
    public class SingleStructureReSpinsStartPopupModule : Module
    {
        private readonly PopupClosingStructureType _closingStructureType;

        public SingleStructureReSpinsStartPopupModule(PopupClosingStructureType closingStructureType)
        {
            _closingStructureType = closingStructureType;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SingleStructureReSpinsStartPopupController>()
                .WithParameter(TypedParameter.From(_closingStructureType))
                .ExternallyOwned();
            builder.RegisterType<SingleStructureReSpinsStartController<SingleStructureReSpinsStartPopupController>>()
                .As<IReSpinsStartPopupController>()
                .InstancePerLifetimeScope();
        }
    }

    /// <summary>The re-spins' end popup of the single structure, closed as its structure says.</summary>
    public class SingleStructureReSpinsEndPopupModule : Module
    {
        private readonly PopupClosingStructureType _closingStructureType;

        public SingleStructureReSpinsEndPopupModule(PopupClosingStructureType closingStructureType)
        {
            _closingStructureType = closingStructureType;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SingleStructureReSpinsEndPopupController>()
                .WithParameter(TypedParameter.From(_closingStructureType))
                .ExternallyOwned();
            builder.RegisterType<SingleStructureReSpinsEndController<SingleStructureReSpinsEndPopupController>>()
                .As<IReSpinsEndPopupController>()
                .InstancePerLifetimeScope();
        }
    }
}
