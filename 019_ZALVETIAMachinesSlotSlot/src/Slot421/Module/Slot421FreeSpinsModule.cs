/*
 * Configures the free-spins popups for this slot. It builds on the shared popup modules, fixes how
 * each popup closes, and adds a custom free-spins indicator and a quantity calculator. Start and
 * retrigger controllers are then layered: a decorator joins the separate-popups start controller
 * with the retrigger controller. A Slot421 decorator then wraps that decorator, along with the
 * super start controller and the spin response provider, as the IFreeSpinStartPopupController.
 */
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.Common;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.SeparatePopups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Data.Calculator;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.SeparatePopups;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Slot.Slot.Slot336.Features.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot370.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.FreeSpinsPopups;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Shared.Popups;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Module
{
    public class Slot421FreeSpinsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<FreeSpinPopupsCommonModule>();

            // Closing behaviour differs per popup: start, end-win and end-no-win close
            // automatically or by button, while retrigger only auto-closes.
            builder.RegisterModule(new FreeSpinSeparatePopupsStartModule(PopupClosingStructureType.AutoCloseWithButton, true));
            builder.RegisterModule(new FreeSpinSeparatePopupsReTriggerModule(PopupClosingStructureType.AutoClose));
            builder.RegisterModule(new FreeSpinSeparatePopupsEndWinModule(PopupClosingStructureType.AutoCloseWithButton));
            builder.RegisterModule(new FreeSpinSeparatePopupsEndNoWinModule(PopupClosingStructureType.AutoCloseWithButton));

            // Custom Fg indicator
            builder.RegisterModule(new CustomFreeSpinsIndicatorModule());
            // Consumers asking for the base CustomFreeSpinsIndicatorComponent receive the Slot370
            // subclass, one per scope.
            builder.RegisterType<Slot370CustomFreeSpinsIndicatorComponent>()
                .As<CustomFreeSpinsIndicatorComponent>().InstancePerLifetimeScope();

            // With ExternallyOwned and no lifetime call, each resolve yields a new instance that
            // the container never disposes.
            builder.RegisterType<Slot421FreeSpinsReTriggerAutoClosePopupController>().ExternallyOwned();         //unused popup, but still use "Provider" so register as ExternallyOwned
            builder.RegisterType<Slot421FreeSpinsReTriggerAutoCloseController>().As<IFreeSpinReTriggerPopupController>().InstancePerLifetimeScope();

            // Super Start Controller
            builder.RegisterType<Slot421SuperFreeSpinsTriggerAutoCloseController>().As<ISuperFreeSpinStartPopupController>().InstancePerLifetimeScope();

            builder.RegisterType<Slot421SuperFreeSpinsTriggerPopupController>().ExternallyOwned();              //unused popup, but still use "Provider" so register as ExternallyOwned
            builder.RegisterType<Slot336FreeSpinsCalculator>().As<IFreeSpinQuantityCalculator>().InstancePerLifetimeScope();

            // This decorator is exposed only as its concrete type. It is per scope, so the Slot421
            // decorator below resolves the same instance within a scope.
            builder.Register(c => new FreeSpinsStartReTriggerPopupControllerDecorator(
                c.Resolve<IConditionProvider>(),
                c.Resolve<IFreeSpinReTriggerPopupController>(),
                //Resolve as SeparatePopupsFreeSpinsStartAutoCloseWithButtonController because this plugin uses separate popups for FS start
                //PopupClosingStructureType.AutoCloseWithButton overwrite the value setting above if changed
                c.Resolve<SeparatePopupsFreeSpinsStartAutoCloseWithButtonController>()
            )).InstancePerLifetimeScope();

            // This is the only IFreeSpinStartPopupController registration in this module. The
            // regular start path reaches it only through the decorator above, while the super
            // start controller and the Slot421MaasSpinModel response provider are handed to it
            // directly.
            builder.Register(c => new Slot421FreeSpinsTriggerPopupControllerDecorator(
                c.Resolve<IConditionProvider>(),
                c.Resolve<IFreeSpinReTriggerPopupController>(),
                c.Resolve<FreeSpinsStartReTriggerPopupControllerDecorator>(),
                c.Resolve<IResponseProvider<Slot421MaasSpinModel>>(),
                c.Resolve<ISuperFreeSpinStartPopupController>()
            )).As<IFreeSpinStartPopupController>().InstancePerLifetimeScope();
        }
    }
}
