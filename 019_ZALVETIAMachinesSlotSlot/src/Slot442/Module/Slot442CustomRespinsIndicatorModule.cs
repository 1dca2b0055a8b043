/*
 * Registers this slot's re-spins indicator pieces in Autofac, each shared within a lifetime scope:
 * a default config, a controller that also handles resets, and an indicator component taken from
 * another slot.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator;
using ZALVETIA.Machines.Slot.Slot.Slot417.Indicators;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Module
{
    public class Slot442CustomRespinsIndicatorModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DefaultCustomReSpinsIndicatorConfig>()
                .As<ICustomReSpinsIndicatorConfig>()
                .InstancePerLifetimeScope();

            // A single registration with two As calls, so both controller interfaces resolve to
            // the same instance within a scope.
            builder.RegisterType<CustomReSpinsWithResetIndicatorController>()
                .As<ICustomReSpinsResetIndicatorController>().As<ICustomReSpinsIndicatorController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot417CustomReSpinsIndicatorComponent>()
                .InstancePerLifetimeScope();
        }
    }
}
