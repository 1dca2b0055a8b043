/*
 * Wires the Slot384 fake-reel components, reusing Slot311 update components and a default reel
 * preparer. The Slot384 fake reels provider is registered under its own type. It is then wrapped
 * in a transpose decorator that serves as IFakeReelsProvider, so users of the interface get
 * transposed output from the same scoped provider instance.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot384.FakeReels;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Module
{
    public class Slot384FakeReelsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Slot311FakeReelsInitGameUpdateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384UpdateFakeReelsBeforeSpinComponent>().InstancePerLifetimeScope();

            builder.RegisterType<Slot384FakeReelsProvider>().InstancePerLifetimeScope();
            builder.Register(c => new Slot311FakeReelsProviderTransposeDecorator(c.Resolve<Slot384FakeReelsProvider>()))
                .As<IFakeReelsProvider>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<DefaultConfigReelsPreparer>().As<IConfigReelsPreparer>().InstancePerLifetimeScope();
            // One registration is exposed under two interfaces, so both resolve to the same
            // instance within a lifetime scope.
            builder.RegisterType<Slot384FakeReelsController>().As<IFakeReelsController>().As<ISlot384FakeReelsController>().InstancePerLifetimeScope();
        }
    }
}
