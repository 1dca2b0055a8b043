/*
 * Registers with Autofac the sticky icon pieces for the regular re-spins on engines 4, 5 and 6, as
 * a chain of named registrations. One position calculator is named StickyRegularReSpins. Each
 * engine gets a movement controller that resolves that calculator, and a reel controller that
 * resolves its own engine's movement controller. A composite gathers the three reel controllers,
 * and the sticky icons controller resolves the composite. All of these are per lifetime scope, so
 * within one scope each name yields a single shared instance.
 */
using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot356.ReSpins.DoubleReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    /// <summary>
    /// The regular re-spins' sticky logic, as the double re-spins' sticky module registers theirs: each row engine of
    /// the single grid (4 to 6) its icons' holder ("sticky_icons_holder_N", invented after the double grid's names) and
    /// reel controller, their composite and the sticky icons controller on the regular re-spins' icon setter
    /// ("StickyRegularReSpins"); the giant sticky icons' controller ("GiantStickyRegularRs") comes with the regular
    /// re-spins from free spins' sticky module, which the regular re-spins module counts on this one to bring.
    /// </summary>
    public class Slot409StickyRegularRsLogicModule : global::Autofac.Module
    {
        /// <summary>
        /// Key shared by the calculator, the composite and the sticky icons controller; resolving
        /// any of them from elsewhere must use this exact name.
        /// </summary>
        public const string StickyRegularReSpins = "StickyRegularReSpins";

        /// <summary>
        /// The first entry also seeds the calculator, and the composite reads exactly entries 0 to
        /// 2, so a different count needs the composite's list changed too.
        /// </summary>
        private static readonly int[] EngineIndexes = { 4, 5, 6 };

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            // Pulls the free-spins sticky module in with this one, so registering this module
            // alone brings both.
            builder.RegisterModule<Slot409StickyIconsRegularRsFromFsLogicModule>();

            // The calculator takes the first engine index (4) as its int argument, and one
            // instance per scope is shared by all three movement controllers through the named
            // resolve.
            builder.RegisterType<Slot409RegularRsStickyPositionCalculator>()
                .WithParameter(new TypedParameter(typeof(int), EngineIndexes[0]))
                .Named<ISlotStickyPositionCalculator>(StickyRegularReSpins)
                .InstancePerLifetimeScope();

            foreach (var engineIndex in EngineIndexes)
            {
                // Engine 5, for example, gives "StickyScatterRegularReSpinsEngineIndex5", which
                // keys both its movement controller and its reel controller, so each reel
                // controller gets its own engine's movement controller.
                var name = EngineName(engineIndex);
                // The int argument is 0 for every engine, while the holder name varies: engine 5
                // gets "sticky_icons_holder_5".
                builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                    .WithParameter(new TypedParameter(typeof(int), 0))
                    .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>(StickyRegularReSpins))
                    .WithParameter(new TypedParameter(typeof(string), "sticky_icons_holder_" + engineIndex))
                    .Named<IIconMovementController>(name)
                    .InstancePerLifetimeScope();

                builder.RegisterType<DefaultStickyIconsReelController>()
                    .WithParameter(new TypedParameter(typeof(int), engineIndex))
                    .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(name))
                    .Named<DefaultStickyIconsReelController>(name)
                    .InstancePerLifetimeScope();
            }

            // A single registration exposed as two services under one name, so resolving the
            // interface or the concrete type in a scope gives the same instance.
            builder.Register(c => new DefaultStickyIconsCompositeReelController(new List<DefaultStickyIconsReelController>
                {
                    c.ResolveNamed<DefaultStickyIconsReelController>(EngineName(EngineIndexes[0])),
                    c.ResolveNamed<DefaultStickyIconsReelController>(EngineName(EngineIndexes[1])),
                    c.ResolveNamed<DefaultStickyIconsReelController>(EngineName(EngineIndexes[2]))
                }))
                .Named<IStickyIconController>(StickyRegularReSpins)
                .Named<DefaultStickyIconsCompositeReelController>(StickyRegularReSpins)
                .InstancePerLifetimeScope();

            // The icon setter named "RegularReSpins" and the composite, resolved through its
            // interface name, are the only named dependencies; the rest are resolved by type.
            builder.Register(c => new Slot409StickyIconsController(
                    c.ResolveNamed<ISlotReSpinsIconSetter>("RegularReSpins"),
                    c.Resolve<Slot409StickyPriceProvider>(),
                    c.Resolve<Slot356StickyIconDataProvider>(),
                    c.ResolveNamed<IStickyIconController>(StickyRegularReSpins),
                    c.Resolve<Slot409IconsConfig>(),
                    c.Resolve<IMachineOpenPopupManager>()))
                .Named<ISlot409StickyIconsController>(StickyRegularReSpins)
                .InstancePerLifetimeScope();
        }

        private static string EngineName(int engineIndex) => "StickyScatterRegularReSpinsEngineIndex" + engineIndex;
    }
}
