/*
 * Composes the free-spin popups and indicator from shared modules and reuses the Slot379 indicator
 * controllers. The start, retrigger, win-end and no-win-end popups each get their own closing
 * structure.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.SeparatePopups;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Slot.Slot.Slot379.Features.FreeSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Module;

public class Slot417FreeSpinsModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterModule<FreeSpinPopupsCommonModule>();
        // The start popup and the win-end popup use the same closing structure type. The retrigger
        // popup and the no-win-end popup share the composite scatter type.
        builder.RegisterModule(new FreeSpinSeparatePopupsStartModule(PopupClosingStructureType.ScatterToStopOrFreeSpins, true));
        builder.RegisterModule(new FreeSpinSeparatePopupsReTriggerModule(PopupClosingStructureType.ScatterToScatterComposite));
        builder.RegisterModule(new FreeSpinSeparatePopupsEndWinModule(PopupClosingStructureType.ScatterToStopOrFreeSpins));
        builder.RegisterModule(new FreeSpinSeparatePopupsEndNoWinModule(PopupClosingStructureType.ScatterToScatterComposite));
        builder.RegisterModule(new CustomFreeSpinsIndicatorModule());
        // The Slot379 controller fills the custom-indicator service. Its helper controller is
        // registered as its own type only.
        builder.RegisterType<Slot379CustomFreeSpinsIndicatorController>().As<ICustomFreeSpinsIndicatorController>().InstancePerLifetimeScope();
        builder.RegisterType<Slot379IndicatorController>().InstancePerLifetimeScope();
    }
}
