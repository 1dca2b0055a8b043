/*
 * Registers the Slot424 fake-reels services as one instance per lifetime scope each. It mixes
 * shared types, components taken from Slot311 and Slot355, and Slot424 providers and controllers
 * bound to shared interfaces.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.TopTapesReplacer;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot424.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
    public class Slot424FakeReelsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot355MysteryIconUpdateAfterSpinComponent>()
                .InstancePerLifetimeScope();

            // Any component that depends on the Slot355 mystery-icon provider interface receives
            // the Slot424 implementation from this scope.
            builder.RegisterType<Slot424MultiEngineMysteryIconProvider>()
                .As<ISlot355MultiEngineMysteryIconProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<MultiEngineTopTapesReplacer>()
                .As<IMultiEngineTopTapesReplacer>()
                .InstancePerLifetimeScope();


            // One registration exposes two services, so both interfaces resolve to the same
            // provider instance within a scope.
            builder.RegisterType<Slot424MultiEngineFakeReelsProvider>()
                .As<IMultiEngineFakeReelsProvider>()
                .As<IFakeReelsProvider>()
                .InstancePerLifetimeScope();

            // AsSelf is needed because listing As<> services removes the concrete type as a
            // default service. With it, the concrete type, the Slot355 base type and
            // IFakeReelsController all yield one shared instance.
            builder.RegisterType<Slot424MultiEngineFakeReelsController>()
                .AsSelf()
                .As<Slot355MultiEngineFakeReelsController>()
                .As<IFakeReelsController>()
                .InstancePerLifetimeScope();

            //Before Spin Fake Features
            builder.RegisterType<Slot424MysteryIconUpdateBeforeSpinComponent>()
                .InstancePerLifetimeScope();
        }
    }
}
