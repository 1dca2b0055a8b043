/*
 * Registers with Autofac the fake-reels parts of this slot, one instance per lifetime scope: two
 * update components, a controller exposed as IFakeReelsController, and a provider chain in which
 * the Frenzy provider is wrapped by the mystery-icon decorator, which is in turn wrapped by the
 * transpose decorator.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot340.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot340.Frenzy.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot340.Modules
{
    public class Slot340FakeReelsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot311FakeReelsInitGameUpdateComponent>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<MultiEngineFakeReelsController>()
                .As<IFakeReelsController>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<FrenzyFakeReelsProvider>()
                .InstancePerLifetimeScope();
            
            // Registered only under its concrete type, so the outer decorator can resolve it while
            // consumers of IFakeReelsProvider never get it directly.
            builder.Register(c => new Slot340MysteryIconFakeReelsProviderDecorator(
                                 c.Resolve<FrenzyFakeReelsProvider>(), 
                                 c.Resolve<ISlot340MysteryReplacementConfig>()))
                   .InstancePerLifetimeScope();
            
            // Outermost link and the only IFakeReelsProvider, so consumers always receive output
            // that has passed through both decorators, mystery first.
            builder.Register(c => new Slot311FakeReelsProviderTransposeDecorator(
                                 c.Resolve<Slot340MysteryIconFakeReelsProviderDecorator>()))
                   .As<IFakeReelsProvider>()
                   .InstancePerLifetimeScope();
        }
    }
}
