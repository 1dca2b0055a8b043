/*
 * Registers the fake-reels services with Autofac, every one shared once per lifetime scope, and
 * exposes the provider, preparer and controller through their interfaces.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot376.Providers.FakeReels;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Module
{
    public class Slot376FakeReelsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Registered under their own concrete types only, so consumers must ask for these
            // classes directly.
            builder.RegisterType<Slot311FakeReelsInitGameUpdateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376MultiEngineFakeReelsProvider>().InstancePerLifetimeScope();
            // Consumers of IFakeReelsProvider receive the wrapping decorator; the inner provider
            // comes from the line above, so within one scope it is the same instance a direct
            // resolve returns.
            builder.Register(c => new Slot311FakeReelsProviderTransposeDecorator(c.Resolve<Slot376MultiEngineFakeReelsProvider>())).As<IFakeReelsProvider>().InstancePerLifetimeScope();

            builder.RegisterType<DefaultConfigReelsPreparer>().As<IConfigReelsPreparer>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineFakeReelsController>().As<IFakeReelsController>().InstancePerLifetimeScope();
        }
    }
}
