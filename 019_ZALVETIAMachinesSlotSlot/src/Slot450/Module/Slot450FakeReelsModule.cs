/*
 * Wires the fake reels feature from Slot311 and Slot355 parts, one instance of each per lifetime
 * scope. The Slot355 multi-engine provider is exposed directly and, through a transpose decorator,
 * as the default IFakeReelsProvider.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.TopTapesReplacer;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Module
{
    public class Slot450FakeReelsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Slot311FakeReelsInitGameUpdateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>().InstancePerLifetimeScope();
            
            builder.RegisterType<Slot355MultiEngineFakeReelsProvider>()
                .As<IMultiEngineFakeReelsProvider>()
                .As<IFakeReelsProvider>()
                .InstancePerLifetimeScope();

            // Autofac returns the last registration of a service, so a single IFakeReelsProvider
            // resolves to this decorator rather than to the Slot355 provider above. The decorator
            // wraps that same scoped instance, and moving this registration above the earlier one
            // would change the default.
            builder.Register(c =>
                new Slot311FakeReelsProviderTransposeDecorator(c.Resolve<IMultiEngineFakeReelsProvider>()))
                .As<IFakeReelsProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultConfigReelsPreparer>().As<IConfigReelsPreparer>().InstancePerLifetimeScope();

            builder.RegisterType<MultiEngineFakeReelsController>().As<IFakeReelsController>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineTopTapesReplacer>().As<IMultiEngineTopTapesReplacer>().InstancePerLifetimeScope();
        }
    }
}
