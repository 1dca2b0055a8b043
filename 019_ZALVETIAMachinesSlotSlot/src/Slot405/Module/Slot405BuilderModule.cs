/*
 * Extends the Slot369 Autofac registration module by replacing three of its registration hooks, so
 * the footer, the free-spins module and the wheel module each get Slot405 versions while every
 * other registration stays as the base defines it.
 */
using Autofac;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot369.Modules;
using ZALVETIA.Machines.Slot.Slot.Slot405.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot405.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot405.Module
{
    public class Slot405BuilderModule : Slot369BuilderModule
    {
        protected override void RegisterFooter(ContainerBuilder builder)
        {
            builder.RegisterType<Slot405FooterComponent>().As<FooterComponent>().InstancePerLifetimeScope();
        }

        protected override void RegisterFreeSpinsModule(ContainerBuilder builder)
        {
            builder.RegisterModule<Slot405FreeSpinsModule>();
        }

        protected override void RegisterWheelModule(ContainerBuilder builder)
        {
            builder.RegisterModule<Slot405WheelModule>();
        }
    }
}
