using Autofac;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.SeparatePopups;

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.SeparatePopups
{
    /// <summary>
    /// The start popup of free spins in separate popups, closed as its structure says; where the machine asks, it
    /// tells of more free spins won during them in the re-trigger's scene.
    /// </summary>
    public class FreeSpinSeparatePopupsStartModule : Module
    {
        private readonly PopupClosingStructureType _closingStructureType;
        private readonly bool _showsReTrigger;

        public FreeSpinSeparatePopupsStartModule(PopupClosingStructureType closingStructureType = PopupClosingStructureType.Default,
            bool showsReTrigger = false)
        {
            _closingStructureType = closingStructureType;
            _showsReTrigger = showsReTrigger;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SeparatePopupsFreeSpinsStartController>()
                .WithParameter(TypedParameter.From(_closingStructureType))
                .WithParameter(TypedParameter.From(_showsReTrigger))
                .AsSelf().As<IFreeSpinStartPopupController>().InstancePerLifetimeScope();
            builder.RegisterType<SeparatePopupsFreeSpinsStartAutoCloseWithButtonController>().InstancePerLifetimeScope();
        }
    }

    /// <summary>The popup of more free spins won during free spins, closed as its structure says.</summary>
    public class FreeSpinSeparatePopupsReTriggerModule : Module
    {
        private readonly PopupClosingStructureType _closingStructureType;

        public FreeSpinSeparatePopupsReTriggerModule(PopupClosingStructureType closingStructureType = PopupClosingStructureType.Default)
        {
            _closingStructureType = closingStructureType;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SeparatePopupsFreeSpinsReTriggerController>()
                .WithParameter(TypedParameter.From(_closingStructureType))
                .As<IFreeSpinReTriggerPopupController>().InstancePerLifetimeScope();
        }
    }

    /// <summary>The end popup of free spins that won, closed as its structure says.</summary>
    public class FreeSpinSeparatePopupsEndWinModule : Module
    {
        private readonly PopupClosingStructureType _closingStructureType;

        public FreeSpinSeparatePopupsEndWinModule(PopupClosingStructureType closingStructureType = PopupClosingStructureType.Default)
        {
            _closingStructureType = closingStructureType;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => new SeparatePopupsFreeSpinsEndController(c.Resolve<IMachineOpenPopupManager>(),
                    c.Resolve<Data.FreeSpinsPopupDataProvider>(), _closingStructureType, true))
                .Keyed<SeparatePopupsFreeSpinsEndController>(true).InstancePerLifetimeScope();
        }
    }

    /// <summary>The end popup of free spins that won nothing, closed as its structure says.</summary>
    public class FreeSpinSeparatePopupsEndNoWinModule : Module
    {
        private readonly PopupClosingStructureType _closingStructureType;

        public FreeSpinSeparatePopupsEndNoWinModule(PopupClosingStructureType closingStructureType = PopupClosingStructureType.Default)
        {
            _closingStructureType = closingStructureType;
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => new SeparatePopupsFreeSpinsEndController(c.Resolve<IMachineOpenPopupManager>(),
                    c.Resolve<Data.FreeSpinsPopupDataProvider>(), _closingStructureType, false))
                .Keyed<SeparatePopupsFreeSpinsEndController>(false).InstancePerLifetimeScope();
        }
    }
}
