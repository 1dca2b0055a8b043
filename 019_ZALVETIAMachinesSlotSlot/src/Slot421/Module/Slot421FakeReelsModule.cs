/*
 * Registers the fake-reels services for this slot, reusing update components and helpers from
 * other slots. Anything that asks for IFakeReelsProvider receives the Slot421 provider wrapped in
 * a transpose decorator, and every service is per lifetime scope.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot333.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot421.FakeReels;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Module
{
    public class Slot421FakeReelsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // These update components resolve only as their concrete types, because no As call is
            // made.
            builder.RegisterType<Slot311FakeReelsInitGameUpdateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot333FakeReelsMakeRequestUpdateComponent>().InstancePerLifetimeScope();

            // The concrete provider is registered as itself so the decorator lambda below can
            // resolve it. It is not exposed as IFakeReelsProvider.
            builder.RegisterType<Slot421FakeReelsProvider>().InstancePerLifetimeScope();

            builder.Register(c => new Slot311FakeReelsProviderTransposeDecorator(c.Resolve<Slot421FakeReelsProvider>()))
                .As<IFakeReelsProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultConfigReelsPreparer>()
                .As<IConfigReelsPreparer>()
                .InstancePerLifetimeScope();

            builder.RegisterType<FakeReelsController>()
                .As<IFakeReelsController>()
                .InstancePerLifetimeScope();
        }
    }
}
