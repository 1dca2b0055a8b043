using Autofac;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.Common;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.SeparatePopups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.SeparatePopups;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Slot.Slot.Slot367.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot367.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.FreeSpinsPopups;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Module {
    /// <summary>
    /// Free Spins module for Slot 414.
    /// </summary>
    public class Slot414FreeSpinsModule : Autofac.Module {
        protected override void Load(ContainerBuilder builder) {
            // Shared free-spin popup services are registered first, so the separate start,
            // retrigger and end popup modules below can build on them.
            builder.RegisterModule<FreeSpinPopupsCommonModule>();

            // The start popup closes on a super-token click, while the retrigger popup is timed
            // and never waits for input mid-session.
            builder.RegisterModule(new FreeSpinSeparatePopupsStartModule(PopupClosingStructureType.ClickBySuperToken, true));
            builder.RegisterModule(new FreeSpinSeparatePopupsReTriggerModule(PopupClosingStructureType.Timed));
            builder.RegisterModule(new FreeSpinSeparatePopupsEndWinModule(PopupClosingStructureType.ClickBySuperToken));
            builder.RegisterModule(new FreeSpinSeparatePopupsEndNoWinModule(PopupClosingStructureType.ClickBySuperToken));

            builder.RegisterModule(new CustomFreeSpinsIndicatorModule());
            // The counter and multiplier types come from Slot367; Slot414 reuses them rather than
            // defining its own.
            builder.RegisterType<Slot367FreeSpinsCounterConfig>().As<ICustomFreeSpinsIndicatorConfig>().InstancePerLifetimeScope();

            builder.RegisterType<Slot357FreeSpinsMultiplierProvider>().InstancePerLifetimeScope();

            // The family's start popup and its controller are the shared separate popups' (closed by the button or
            // after the popup's idle), the re-trigger's are Slot421's of the same names: no file holds 367's.
            // Popup controllers are ExternallyOwned, so the container does not dispose them; the
            // per-scope controllers that use them own their lifetime.
            builder.RegisterType<FreeSpinsSeparatePopupController>().ExternallyOwned();
            builder.RegisterType<SeparatePopupsFreeSpinsStartAutoCloseWithButtonController>().As<IFreeSpinStartPopupController>().InstancePerLifetimeScope();

            builder.RegisterType<Slot421FreeSpinsReTriggerAutoClosePopupController>().ExternallyOwned();
            builder.RegisterType<Slot421FreeSpinsReTriggerAutoCloseController>().As<IFreeSpinReTriggerPopupController>().InstancePerLifetimeScope();
            // The start popup, or the re-trigger's where a free spin won more (as 421's and 384's modules hand theirs on; nothing did).
            builder.Register(c => new FreeSpinsStartReTriggerPopupControllerDecorator(c.Resolve<IConditionProvider>(),
                    c.Resolve<IFreeSpinReTriggerPopupController>(), c.Resolve<SeparatePopupsFreeSpinsStartAutoCloseWithButtonController>()))
                .As<IFreeSpinStartPopupController>().InstancePerLifetimeScope();
        }
    }
}
