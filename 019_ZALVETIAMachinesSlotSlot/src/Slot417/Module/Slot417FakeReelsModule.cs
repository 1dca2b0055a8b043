/*
 * Registers the fake-reels components for multi-engine play, reusing components from other
 * machines alongside this machine's mystery-icon provider, controller and reel provider. A
 * registration with several As clauses yields one shared instance per scope for all of its
 * services.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot417.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Module;

public class Slot417FakeReelsModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
            .InstancePerLifetimeScope();
        builder.RegisterType<Slot355MysteryIconUpdateAfterSpinComponent>()
            .InstancePerLifetimeScope();
        builder.RegisterType<Slot417MysteryIconUpdateBeforeSpinComponent>()
            .InstancePerLifetimeScope();
        // Consumers asking for this machine's interface or the Slot355 interface receive the same
        // per-scope instance.
        builder.RegisterType<Slot417MultiEngineMysteryIconProvider>()
            .AsSelf()
            .As<ISlot417MultiEngineMysteryIconProvider>()
            .As<ISlot355MultiEngineMysteryIconProvider>()
            .InstancePerLifetimeScope();
        // Code that depends on the Slot355 controller class is handed this machine's controller
        // instead.
        builder.RegisterType<Slot417MultiEngineFakeReelsController>()
            .AsSelf()
            .As<Slot355MultiEngineFakeReelsController>()
            .As<IFakeReelsController>()
            .InstancePerLifetimeScope();
        builder.RegisterType<Slot417MultiEngineFakeReelsProvider>()
            .As<IMultiEngineFakeReelsProvider>()
            .As<IFakeReelsProvider>()
            .InstancePerLifetimeScope();
    }
}
