/*
 * Sets up the free-spin start and end popups by loading the shared popup modules and wrapping the
 * multiple-states controllers in footer decorators. The start popup gets one locker decorator. The
 * end popup gets two layers: an unlock decorator over a lock decorator over the end controller.
 * Each decorator receives ISpinStopFooter along with the controller it wraps.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.MultipleStates;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Infra;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Modules.Structure.MultipleStates;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot290.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot311.FreeSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Modules
{
    public class Slot311FreeSpinsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Loads the shared popup registrations for the common, start, end and re-trigger
            // states and for state setup.
            builder.RegisterModule<FreeSpinPopupsCommonModule>();
            builder.RegisterModule<FreeSpinPopupsMultipleStatesStartModule>();
            builder.RegisterModule<FreeSpinPopupsMultipleStatesEndModule>();
            builder.RegisterModule<FreeSpinPopupsMultipleStatesReTriggerModule>();
            builder.RegisterModule<FreeSpinPopupsCommonStatesSetupModule>();

            // The inner controllers are registered as concrete types only, so callers reach them
            // through the decorators below rather than by interface.
            builder.RegisterType<MultipleStatesFreeSpinsStartController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<MultipleStatesFreeSpinsEndController>()
                .InstancePerLifetimeScope();

            // The start popup interface resolves to the footer-locker decorator around the
            // multiple-states start controller.
            builder.Register(c =>
                {
                    return new Slot290FreeSpinsStartPopupControllerFooterLockerDecorator(
                        c.Resolve<ISpinStopFooter>(),
                        c.Resolve<MultipleStatesFreeSpinsStartController>());
                })
                .As<IFreeSpinStartPopupController>()
                .InstancePerLifetimeScope();

            // Inner end-popup layer, registered only as its own type so the unlock decorator below
            // can resolve it by type without a cycle.
            builder.Register(c =>
                {
                    return new Slot311FreeSpinsEndControllerFooterLockDecorator(
                        c.Resolve<ISpinStopFooter>(),
                        c.Resolve<MultipleStatesFreeSpinsEndController>());
                })
                .InstancePerLifetimeScope();

            // Outer end-popup layer: IFreeSpinEndPopupController consumers get the unlock
            // decorator, which wraps the lock decorator, which wraps the multiple-states end
            // controller.
            builder.Register(c =>
                {
                    return new Slot290FreeSpinsEndControllerFooterUnlockDecorator(
                        c.Resolve<ISpinStopFooter>(),
                        c.Resolve<Slot311FreeSpinsEndControllerFooterLockDecorator>());
                })
                .As<IFreeSpinEndPopupController>()
                .InstancePerLifetimeScope();
        }
    }
}
