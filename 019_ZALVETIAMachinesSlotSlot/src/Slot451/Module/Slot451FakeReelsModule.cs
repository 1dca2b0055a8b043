/*
 * Builds the Slot451 fake reels setup mostly from components written for Slot311 and Slot355: a
 * free spins recovery fake reels updater, mystery icon updaters for before and after a spin, a
 * multi-engine fake reels controller and provider, and a multi-engine top tapes replacer. The one
 * Slot451 type, the mystery icon provider, is registered as the Slot355 multi-engine mystery icon
 * provider interface.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.TopTapesReplacer;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot451.FakeReels;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    /// <summary>
    /// Module class for Slot451 fake reels components.
    /// </summary>
    public class Slot451FakeReelsModule : Autofac.Module
    {
        protected override void Load(
            ContainerBuilder builder
        )
        {
            builder.RegisterType<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot355MysteryIconUpdateAfterSpinComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot355MysteryIconUpdateBeforeSpinComponent>()
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot451MultiEngineMysteryIconProvider>()
                .As<ISlot355MultiEngineMysteryIconProvider>()
                .InstancePerLifetimeScope();

            // Registered both as itself and as IFakeReelsController, so both lookups return the
            // same instance within a scope.
            builder.RegisterType<Slot355MultiEngineFakeReelsController>()
                .AsSelf()
                .As<IFakeReelsController>()
                .InstancePerLifetimeScope();

            // One instance per scope backs both provider interfaces.
            builder.RegisterType<Slot355MultiEngineFakeReelsProvider>()
                .As<IMultiEngineFakeReelsProvider>()
                .As<IFakeReelsProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<MultiEngineTopTapesReplacer>()
                .As<IMultiEngineTopTapesReplacer>()
                .InstancePerLifetimeScope();
        }
    }
}
