/*
 * Wires, through Autofac, two parallel groups of sticky-icon controllers for indexes 7 to 12, and
 * the controllers that use them. One group draws into the sticky_multiplier_icons_holder_N holders
 * and the other into the anim_icons_holder_N holders. For each index, a
 * ReelsAreaIconMovementWithCalculatorController is bound to the position calculator keyed
 * StickyDoubleReSpins and to a holder name, then handed to a DefaultStickyIconsReelController for
 * the same index. Each group of six is wrapped in a DefaultStickyIconsCompositeReelController
 * published under a group key. Slot409StickyIconsController takes the multiplier group,
 * Slot409StickyIconsMultiplierController takes both groups, and every registration is shared per
 * lifetime scope.
 */
using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot356.ReSpins.DoubleReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.MultiplierReSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    /// <summary>
    /// Adding this module to a ContainerBuilder runs Load, which only adds registrations. No
    /// component is built until something resolves it from a lifetime scope.
    /// </summary>
    public class Slot409StickyMultiplierDoubleRsLogicModule : global::Autofac.Module
    {
        /// <summary>
        /// Key for the multiplier group. Autofac keys a named service by name and service type
        /// together, so this one string identifies four separate services: the composite as
        /// IStickyIconController, the composite as itself, the ISlot409StickyIconsController and
        /// the Slot409StickyIconsMultiplierController. Because the keys are public constants, other
        /// modules can resolve these services by them.
        /// </summary>
        public const string StickyDoubleReSpinsWithMultiplier = "StickyDoubleReSpinsWithMultiplier";

        /// <summary>
        /// Keys for the six per-index services of the multiplier group. IndexN pairs with index
        /// 6+N, so Index1 maps to 7 and sticky_multiplier_icons_holder_7, and Index6 maps to 12.
        /// Each key names both an IIconMovementController and a DefaultStickyIconsReelController.
        /// </summary>
        public const string StickyScatterDoubleReSpinsEngineWithMultiplierIndex1 =
            "StickyScatterDoubleReSpinsEngineWithMultiplierIndex1";

        public const string StickyScatterDoubleReSpinsEngineWithMultiplierIndex2 =
            "StickyScatterDoubleReSpinsEngineWithMultiplierIndex2";

        public const string StickyScatterDoubleReSpinsEngineWithMultiplierIndex3 =
            "StickyScatterDoubleReSpinsEngineWithMultiplierIndex3";

        public const string StickyScatterDoubleReSpinsEngineWithMultiplierIndex4 =
            "StickyScatterDoubleReSpinsEngineWithMultiplierIndex4";

        public const string StickyScatterDoubleReSpinsEngineWithMultiplierIndex5 =
            "StickyScatterDoubleReSpinsEngineWithMultiplierIndex5";

        public const string StickyScatterDoubleReSpinsEngineWithMultiplierIndex6 =
            "StickyScatterDoubleReSpinsEngineWithMultiplierIndex6";

        /// <summary>
        /// Key for the frame group's composite, published both as IStickyIconController and as
        /// DefaultStickyIconsCompositeReelController.
        /// </summary>
        public const string StickyDoubleReSpinsMultiplierWithFrame = "StickyDoubleReSpinsMultiplierWithFrame";

        /// <summary>
        /// Keys for the six per-index services of the frame group. They use the same IndexN to 6+N
        /// mapping as the multiplier keys but point at the anim_icons_holder_N holders.
        /// </summary>
        public const string StickyScatterDoubleReSpinsEngineIndex1WithFrame =
            "StickyScatterDoubleReSpinsEngineIndex1WithFrame";

        public const string StickyScatterDoubleReSpinsEngineIndex2WithFrame =
            "StickyScatterDoubleReSpinsEngineIndex2WithFrame";

        public const string StickyScatterDoubleReSpinsEngineIndex3WithFrame =
            "StickyScatterDoubleReSpinsEngineIndex3WithFrame";

        public const string StickyScatterDoubleReSpinsEngineIndex4WithFrame =
            "StickyScatterDoubleReSpinsEngineIndex4WithFrame";

        public const string StickyScatterDoubleReSpinsEngineIndex5WithFrame =
            "StickyScatterDoubleReSpinsEngineIndex5WithFrame";

        public const string StickyScatterDoubleReSpinsEngineIndex6WithFrame =
            "StickyScatterDoubleReSpinsEngineIndex6WithFrame";

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // The order of these two calls matters only for unnamed AsSelf lookups. Autofac gives
            // a plain service its last registration, so an unnamed
            // DefaultStickyIconsCompositeReelController or DefaultStickyIconsReelController
            // resolves to a frame-group instance. Keyed lookups inside the lambdas run at resolve
            // time, so it does not matter where their targets are registered.
            RegisterMultiplierLogic(builder);
            RegisterFrameStickyLogic(builder);

            // Built by lambda so that the two IStickyIconController arguments can be chosen by
            // key: the frame composite first, then the multiplier composite. Both have the same
            // service type, so swapping the keys would still compile but would swap the groups.
            // The controller is published only under its key, so callers must use ResolveNamed
            // with StickyDoubleReSpinsWithMultiplier.
            builder.Register(c => new Slot409StickyIconsMultiplierController(
                    c.Resolve<Slot409MultiplierProvider>(),
                    c.ResolveNamed<IStickyIconController>(StickyDoubleReSpinsMultiplierWithFrame),
                    c.ResolveNamed<IStickyIconController>(StickyDoubleReSpinsWithMultiplier),
                    c.Resolve<IMachineOpenPopupManager>()))
                .Named<Slot409StickyIconsMultiplierController>(StickyDoubleReSpinsWithMultiplier)
                .InstancePerLifetimeScope();
        }

        private void RegisterMultiplierLogic(ContainerBuilder builder)
        {
            // Movement controller for index 7 of the multiplier group. TypedParameter matches
            // constructor parameters by type, so 0 goes to an int parameter and the holder name to
            // a string parameter. A constructor with two int parameters would get the same value
            // in both. If no ISlotStickyPositionCalculator is keyed StickyDoubleReSpins,
            // resolution throws.
            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(TypedParameter.From(0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>(
                    "StickyDoubleReSpins"))
                .WithParameter(TypedParameter.From("sticky_multiplier_icons_holder_7"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineWithMultiplierIndex1)
                .InstancePerLifetimeScope();

            // Reel controller for index 7, given the movement controller registered just above
            // under the same key. Its int matches the suffix of that holder name. AsSelf together
            // with Named exposes it both unnamed and keyed; the composite uses only the keyed
            // form.
            builder.RegisterType<DefaultStickyIconsReelController>().AsSelf()
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineWithMultiplierIndex1)
                .WithParameter(TypedParameter.From(7))
                .WithParameter(
                    ResolvedParameter.ForNamed<IIconMovementController>(
                        StickyScatterDoubleReSpinsEngineWithMultiplierIndex1))
                .InstancePerLifetimeScope();

            // Index 8 repeats the index 7 pattern; only the holder suffix, the int and the key
            // change. Adding an index needs both registrations, a new key constant and an entry in
            // the composite list below.
            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(TypedParameter.From(0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>(
                    "StickyDoubleReSpins"))
                .WithParameter(TypedParameter.From("sticky_multiplier_icons_holder_8"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineWithMultiplierIndex2)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>().AsSelf()
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineWithMultiplierIndex2)
                .WithParameter(TypedParameter.From(8))
                .WithParameter(
                    ResolvedParameter.ForNamed<IIconMovementController>(
                        StickyScatterDoubleReSpinsEngineWithMultiplierIndex2))
                .InstancePerLifetimeScope();

            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(TypedParameter.From(0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>(
                    "StickyDoubleReSpins"))
                .WithParameter(TypedParameter.From("sticky_multiplier_icons_holder_9"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineWithMultiplierIndex3)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>().AsSelf()
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineWithMultiplierIndex3)
                .WithParameter(TypedParameter.From(9))
                .WithParameter(
                    ResolvedParameter.ForNamed<IIconMovementController>(
                        StickyScatterDoubleReSpinsEngineWithMultiplierIndex3))
                .InstancePerLifetimeScope();

            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(TypedParameter.From(0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>(
                    "StickyDoubleReSpins"))
                .WithParameter(TypedParameter.From("sticky_multiplier_icons_holder_10"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineWithMultiplierIndex4)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>().AsSelf()
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineWithMultiplierIndex4)
                .WithParameter(TypedParameter.From(10))
                .WithParameter(
                    ResolvedParameter.ForNamed<IIconMovementController>(
                        StickyScatterDoubleReSpinsEngineWithMultiplierIndex4))
                .InstancePerLifetimeScope();

            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(TypedParameter.From(0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>(
                    "StickyDoubleReSpins"))
                .WithParameter(TypedParameter.From("sticky_multiplier_icons_holder_11"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineWithMultiplierIndex5)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>().AsSelf()
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineWithMultiplierIndex5)
                .WithParameter(TypedParameter.From(11))
                .WithParameter(
                    ResolvedParameter.ForNamed<IIconMovementController>(
                        StickyScatterDoubleReSpinsEngineWithMultiplierIndex5))
                .InstancePerLifetimeScope();

            // Index 12 is the last of the multiplier group. The composite below lists exactly
            // these six keys, Index1 through Index6.
            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(TypedParameter.From(0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>(
                    "StickyDoubleReSpins"))
                .WithParameter(TypedParameter.From("sticky_multiplier_icons_holder_12"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineWithMultiplierIndex6)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>().AsSelf()
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineWithMultiplierIndex6)
                .WithParameter(TypedParameter.From(12))
                .WithParameter(
                    ResolvedParameter.ForNamed<IIconMovementController>(
                        StickyScatterDoubleReSpinsEngineWithMultiplierIndex6))
                .InstancePerLifetimeScope();

            // Consumer of the multiplier group. It receives the icon setter keyed DoubleReSpins,
            // the price and data providers, the config, the popup manager and the multiplier
            // composite. Because the composite is per lifetime scope, this controller and
            // Slot409StickyIconsMultiplierController share one composite instance within a scope.
            builder.Register(c => new Slot409StickyIconsController(
                    c.ResolveNamed<ISlotReSpinsIconSetter>("DoubleReSpins"),
                    c.Resolve<Slot409StickyPriceProvider>(),
                    c.Resolve<Slot356StickyIconDataProvider>(),
                    c.ResolveNamed<IStickyIconController>(StickyDoubleReSpinsWithMultiplier),
                    c.Resolve<Slot409IconsConfig>(),
                    c.Resolve<IMachineOpenPopupManager>()))
                .Named<ISlot409StickyIconsController>(StickyDoubleReSpinsWithMultiplier)
                .InstancePerLifetimeScope();

            // Built from the config's AllStickyIconIndexes and from the spin and start-game
            // response providers. With no As or Named call, Register exposes it under its own
            // concrete type, which is how the unkeyed Slot356StickyIconDataProvider lookup above
            // finds it.
            builder.Register(c => new Slot356StickyIconDataProvider(
                    c.Resolve<Slot409IconsConfig>().AllStickyIconIndexes,
                    c.Resolve<IResponseProvider<SpinResponse>>(),
                    c.Resolve<IStartGameResponseProvider>()))
                .InstancePerLifetimeScope();
            
            // Composite for the multiplier group, holding the six reel controllers in key order
            // Index1 to Index6, which is indexes 7 to 12. This one registration exposes three
            // services. Within a scope, the same instance is returned whether it is resolved
            // unnamed, as a keyed IStickyIconController or as a keyed composite.
            builder.Register(c =>
                    new DefaultStickyIconsCompositeReelController(new List<DefaultStickyIconsReelController>
                    {
                        c.ResolveNamed<DefaultStickyIconsReelController>(
                            StickyScatterDoubleReSpinsEngineWithMultiplierIndex1),
                        c.ResolveNamed<DefaultStickyIconsReelController>(
                            StickyScatterDoubleReSpinsEngineWithMultiplierIndex2),
                        c.ResolveNamed<DefaultStickyIconsReelController>(
                            StickyScatterDoubleReSpinsEngineWithMultiplierIndex3),
                        c.ResolveNamed<DefaultStickyIconsReelController>(
                            StickyScatterDoubleReSpinsEngineWithMultiplierIndex4),
                        c.ResolveNamed<DefaultStickyIconsReelController>(
                            StickyScatterDoubleReSpinsEngineWithMultiplierIndex5),
                        c.ResolveNamed<DefaultStickyIconsReelController>(
                            StickyScatterDoubleReSpinsEngineWithMultiplierIndex6)
                    }))
                .AsSelf()
                .Named<IStickyIconController>(StickyDoubleReSpinsWithMultiplier)
                .Named<DefaultStickyIconsCompositeReelController>(StickyDoubleReSpinsWithMultiplier)
                .InstancePerLifetimeScope();
        }

        /// <summary>
        /// Frame group. It has the same shape as the multiplier group, uses the same
        /// StickyDoubleReSpins calculator and the same indexes 7 to 12, and differs only in its
        /// keys and its anim_icons_holder_N holder names.
        /// </summary>
        private void RegisterFrameStickyLogic(ContainerBuilder builder)
        {
            // Index 7 of the frame group. Its key differs from the multiplier group's Index1 key,
            // so both IIconMovementController registrations stay reachable by key.
            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(TypedParameter.From(0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>(
                    "StickyDoubleReSpins"))
                .WithParameter(TypedParameter.From("anim_icons_holder_7"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex1WithFrame)
                .InstancePerLifetimeScope();

            // Frame reel controller for index 7, paired with the movement controller above through
            // the shared key StickyScatterDoubleReSpinsEngineIndex1WithFrame.
            builder.RegisterType<DefaultStickyIconsReelController>().AsSelf()
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex1WithFrame)
                .WithParameter(TypedParameter.From(7))
                .WithParameter(
                    ResolvedParameter.ForNamed<IIconMovementController>(
                        StickyScatterDoubleReSpinsEngineIndex1WithFrame))
                .InstancePerLifetimeScope();

            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(TypedParameter.From(0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>(
                    "StickyDoubleReSpins"))
                .WithParameter(TypedParameter.From("anim_icons_holder_8"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex2WithFrame)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>().AsSelf()
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex2WithFrame)
                .WithParameter(TypedParameter.From(8))
                .WithParameter(
                    ResolvedParameter.ForNamed<IIconMovementController>(
                        StickyScatterDoubleReSpinsEngineIndex2WithFrame))
                .InstancePerLifetimeScope();

            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(TypedParameter.From(0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>(
                    "StickyDoubleReSpins"))
                .WithParameter(TypedParameter.From("anim_icons_holder_9"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex3WithFrame)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>().AsSelf()
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex3WithFrame)
                .WithParameter(TypedParameter.From(9))
                .WithParameter(
                    ResolvedParameter.ForNamed<IIconMovementController>(
                        StickyScatterDoubleReSpinsEngineIndex3WithFrame))
                .InstancePerLifetimeScope();

            // Index 10 of the frame group: holder anim_icons_holder_10, int 10, key
            // Index4WithFrame, again following the IndexN to 6+N mapping.
            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(TypedParameter.From(0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>(
                    "StickyDoubleReSpins"))
                .WithParameter(TypedParameter.From("anim_icons_holder_10"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex4WithFrame)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>().AsSelf()
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex4WithFrame)
                .WithParameter(TypedParameter.From(10))
                .WithParameter(
                    ResolvedParameter.ForNamed<IIconMovementController>(
                        StickyScatterDoubleReSpinsEngineIndex4WithFrame))
                .InstancePerLifetimeScope();

            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(TypedParameter.From(0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>(
                    "StickyDoubleReSpins"))
                .WithParameter(TypedParameter.From("anim_icons_holder_11"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex5WithFrame)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>().AsSelf()
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex5WithFrame)
                .WithParameter(TypedParameter.From(11))
                .WithParameter(
                    ResolvedParameter.ForNamed<IIconMovementController>(
                        StickyScatterDoubleReSpinsEngineIndex5WithFrame))
                .InstancePerLifetimeScope();

            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(TypedParameter.From(0))
                .WithParameter(ResolvedParameter.ForNamed<ISlotStickyPositionCalculator>(
                    "StickyDoubleReSpins"))
                .WithParameter(TypedParameter.From("anim_icons_holder_12"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex6WithFrame)
                .InstancePerLifetimeScope();

            // Index 12 of the frame group. It is the last DefaultStickyIconsReelController
            // registered with AsSelf, so an unnamed lookup of that type returns this instance
            // rather than any multiplier-group controller.
            builder.RegisterType<DefaultStickyIconsReelController>().AsSelf()
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex6WithFrame)
                .WithParameter(TypedParameter.From(12))
                .WithParameter(
                    ResolvedParameter.ForNamed<IIconMovementController>(
                        StickyScatterDoubleReSpinsEngineIndex6WithFrame))
                .InstancePerLifetimeScope();
            
            // Frame composite, listing the six frame reel controllers in the same order, 7 to 12.
            // It is registered after the multiplier composite, so it is the default for unnamed
            // DefaultStickyIconsCompositeReelController lookups. Code that needs a particular
            // group should resolve it by key.
            builder.Register(c =>
                    new DefaultStickyIconsCompositeReelController(new List<DefaultStickyIconsReelController>
                    {
                        c.ResolveNamed<DefaultStickyIconsReelController>(
                            StickyScatterDoubleReSpinsEngineIndex1WithFrame),
                        c.ResolveNamed<DefaultStickyIconsReelController>(
                            StickyScatterDoubleReSpinsEngineIndex2WithFrame),
                        c.ResolveNamed<DefaultStickyIconsReelController>(
                            StickyScatterDoubleReSpinsEngineIndex3WithFrame),
                        c.ResolveNamed<DefaultStickyIconsReelController>(
                            StickyScatterDoubleReSpinsEngineIndex4WithFrame),
                        c.ResolveNamed<DefaultStickyIconsReelController>(
                            StickyScatterDoubleReSpinsEngineIndex5WithFrame),
                        c.ResolveNamed<DefaultStickyIconsReelController>(
                            StickyScatterDoubleReSpinsEngineIndex6WithFrame)
                    }))
                .AsSelf()
                .Named<IStickyIconController>(StickyDoubleReSpinsMultiplierWithFrame)
                .Named<DefaultStickyIconsCompositeReelController>(StickyDoubleReSpinsMultiplierWithFrame)
                .InstancePerLifetimeScope();
        }
    }
}
