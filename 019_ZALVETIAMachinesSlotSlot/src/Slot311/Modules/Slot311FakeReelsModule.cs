/*
 * Registers the Slot311 fake-reel pieces: three update components, the controller, the mystery
 * icon provider and a provider chain. IFakeReelsProvider resolves to a transpose decorator
 * wrapping a mystery-icon decorator, which wraps the base Slot311FakeReelsProvider. All of them
 * are per lifetime scope.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Modules
{
    public class Slot311FakeReelsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The update components are registered as their own types only, so they are reached by
            // concrete type rather than through an interface.
            builder.RegisterType<Slot311FakeReelsInitGameUpdateComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot311FakeReelsMakeRequestUpdateComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<FakeReelsController>()
                .As<IFakeReelsController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot311MysteryIconProvider>()
                .As<ISlot311MysteryIconProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot311FakeReelsProvider>()
                .InstancePerLifetimeScope();

            // Middle layer that receives the base provider, the mystery icon provider and the
            // fake-reels config. It is registered as its concrete type only, which is how the
            // outer layer resolves it. Resolving IFakeReelsProvider here instead would lead back
            // to the transpose layer itself.
            builder.Register(c =>
                {
                    return new Slot311MysteryIconFakeReelsProviderDecorator(
                        c.Resolve<Slot311FakeReelsProvider>(),
                        c.Resolve<ISlot311MysteryIconProvider>(),
                        c.Resolve<Config.FakeReels.Slot311FakeReelsConfig>()
                    );
                })
                .InstancePerLifetimeScope();

            // Outer layer exposed as IFakeReelsProvider, so every consumer gets the transpose
            // decorator holding the mystery-icon layer.
            builder.Register(c =>
                {
                    return new Slot311FakeReelsProviderTransposeDecorator(
                        c.Resolve<Slot311MysteryIconFakeReelsProviderDecorator>()
                    );
                })
                .As<IFakeReelsProvider>()
                .InstancePerLifetimeScope();
        }
    }
}
