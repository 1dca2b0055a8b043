/*
 * Wires this slot's fake reels into Autofac, with each service shared within a lifetime scope. It
 * registers update components for game init, free spins recovery, and before and after a spin. It
 * also registers a provider exposed under two interfaces, a controller built by hand, a config
 * reels preparer and a top tapes replacer. The controller needs a map from real icons to their
 * fake icon lists, which the container cannot infer, so it is built in a lambda.
 */
using System.Collections.Generic;
using Autofac;
using ZALVETIA.Machines.Shared.Slot.FakeReels;
using ZALVETIA.Machines.Shared.Slot.TopTapesReplacer;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.FakeReels;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Module
{
    public class Slot442FakeReelsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Slot442FakeReelsInitGameUpdateComponent>().InstancePerLifetimeScope();

            builder.RegisterType<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>().InstancePerLifetimeScope();

            // Both interfaces resolve to the same provider instance within a scope, so the
            // controller and generic fake reels consumers use one object.
            builder.RegisterType<Slot442FakeReelsProvider>()
                .As<IFakeReelsProvider>()
                .As<ISlot442CustomFakeReelsProvider>().InstancePerLifetimeScope();

            // The map's keys are the config's credit and upgrade icons, and its values are their
            // fake substitutes. The collection initializer calls Add, so if CreditIcon equals
            // UpgradeIcon, resolving the controller throws an ArgumentException. A fresh
            // dictionary is built each time the lambda runs.
            builder.Register(c => new Slot442MultiEngineFakeReelsController(
                    c.Resolve<IMultiEngineIconEnumerators>(),
                    c.Resolve<ISlot442CustomFakeReelsProvider>(),
                    c.Resolve<ISlotSharedDataStorage>(),
                    c.Resolve<Slot442MainConfig>(),

                    new Dictionary<int, List<int>>
                    {
                        { c.Resolve<Slot442MainConfig>().Icons.CreditIcon, c.Resolve<Slot442MainConfig>().Icons.FakeCreditIcons },
                        { c.Resolve<Slot442MainConfig>().Icons.UpgradeIcon, c.Resolve<Slot442MainConfig>().Icons.FakeUpgradeIcons }
                    }))
                .As<IFakeReelsController>()
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultConfigReelsPreparer>()
                .As<IConfigReelsPreparer>()
                .InstancePerLifetimeScope();

            builder.RegisterType<MultiEngineTopTapesReplacer>()
                .As<IMultiEngineTopTapesReplacer>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442FakeReelsUpdateBeforeSpinComponent>().InstancePerLifetimeScope();
            
            builder.RegisterType<Slot442FakeReelsUpdateAfterSpinComponent>().InstancePerLifetimeScope();
        }
    }
}
