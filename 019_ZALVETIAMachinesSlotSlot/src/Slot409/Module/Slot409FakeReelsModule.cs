/*
 * Registers the fake-reel component, initializer, controller and provider for this slot. Each is
 * registered with one instance per lifetime scope, so all consumers within a scope share the same
 * objects.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot409.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    public class Slot409FakeReelsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<Slot409FakeReelsComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409FakeReelInitializeComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot409FakeReelsController>().As<IFakeReelsController>().InstancePerLifetimeScope();
            // One registration exposed under two interfaces, so resolving either
            // IMultiEngineFakeReelsProvider or IFakeReelsProvider in a scope returns the same
            // provider instance.
            builder.RegisterType<Slot409FakeReelsProvider>()
                .As<IMultiEngineFakeReelsProvider>()
                .As<IFakeReelsProvider>()
                .InstancePerLifetimeScope();
        }
    }
}
