/*
 * Registers in Autofac the sticky-icon components used during double re-spins on six reels. One
 * position calculator is shared by six movement controllers, and each movement controller is tied
 * to its own holder name. Each movement controller feeds one reel controller, and the six reel
 * controllers are gathered in a fixed order into a composite. That composite is exposed as
 * IStickyIconController under the StickyDoubleReSpins name and is injected into the Slot409 sticky
 * icons controller, which also gets a data provider built from the icons config. Every
 * registration here is per lifetime scope, so within one scope every consumer sees the same
 * instances.
 */
using System.Collections.Generic;
using Autofac;
using Autofac.Core;
using Autofac.Features.AttributeFilters;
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

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    /// <summary>
    /// Autofac module that takes effect once added with ContainerBuilder.RegisterModule, which runs
    /// Load while the container is built. Its string constants are the service names that consumers
    /// must pass to ResolveNamed.
    /// </summary>
    public class Slot409StickyDoubleRsLogicModule : global::Autofac.Module
    {
        /// <summary>
        /// One name is shared by the calculator, the composite reel controller and the Slot409
        /// sticky icons controller. The names do not clash because each is registered as a
        /// different service type.
        /// </summary>
        public const string StickyDoubleReSpins = "StickyDoubleReSpins";

        /// <summary>
        /// Six names, one per reel slot, and each labels both a movement controller and the reel
        /// controller built on it. Index1 to Index6 map in turn to holder suffixes 7 to 12 and to
        /// reel controller ints 7 to 12.
        /// </summary>
        public const string StickyScatterDoubleReSpinsEngineIndex1 = "StickyScatterDoubleReSpinsEngineIndex1";
        public const string StickyScatterDoubleReSpinsEngineIndex2 = "StickyScatterDoubleReSpinsEngineIndex2";
        public const string StickyScatterDoubleReSpinsEngineIndex3 = "StickyScatterDoubleReSpinsEngineIndex3";
        public const string StickyScatterDoubleReSpinsEngineIndex4 = "StickyScatterDoubleReSpinsEngineIndex4";
        public const string StickyScatterDoubleReSpinsEngineIndex5 = "StickyScatterDoubleReSpinsEngineIndex5";
        public const string StickyScatterDoubleReSpinsEngineIndex6 = "StickyScatterDoubleReSpinsEngineIndex6";

        /// <summary>
        /// Named services are looked up when a component is resolved, not when it is registered. So
        /// the order of the registrations inside RegisterStickyLogic does not affect which instance
        /// a consumer receives.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            RegisterStickyLogic(builder);
        }

        private void RegisterStickyLogic(ContainerBuilder builder)
        {
            // The int 7 fills the calculator's int constructor parameter. It is registered only by
            // name, so consumers must reach it through ResolveNamed. Because it is per lifetime
            // scope, all six movement controllers in one scope receive this same calculator
            // instance.
            builder.RegisterType<Slot409DoubleRsStickyPositionCalculator>()
                .WithParameter(new TypedParameter(typeof(int), 7))
                .Named<ISlotStickyPositionCalculator>(StickyDoubleReSpins)
                .InstancePerLifetimeScope();
            #region Calculators

            // The ResolvedParameter predicate matches any constructor parameter typed
            // ISlotStickyPositionCalculator and fills it with the named calculator above. The
            // TypedParameters fill the int parameter with 0 and the string parameter with the
            // holder name. The six movement registrations differ only in holder name and service
            // name, so adding a reel means copying a pair and a constant and adding the new reel
            // controller to the composite list.
            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(new TypedParameter(typeof(int), 0))
                .WithParameter(new ResolvedParameter((parameterInfo, context) => parameterInfo.ParameterType == typeof(ISlotStickyPositionCalculator),
                    (parameterInfo, context) => context.ResolveNamed<ISlotStickyPositionCalculator>(StickyDoubleReSpins)))
                .WithParameter(new TypedParameter(typeof(string), "sticky_icons_holder_7"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex1)
                .InstancePerLifetimeScope();

            // Receives the int 7, matching the holder sticky_icons_holder_7, and the movement
            // controller named Index1. It is exposed both by name and through AsSelf. Since all
            // six reel controllers use AsSelf, an unnamed resolve of
            // DefaultStickyIconsReelController returns the one registered last, so use the name to
            // get a specific reel.
            builder.RegisterType<DefaultStickyIconsReelController>()
                .AsSelf()
                .WithParameter(new TypedParameter(typeof(int), 7))
                .WithParameter(new ResolvedParameter((parameterInfo, context) => parameterInfo.ParameterType == typeof(IIconMovementController),
                    (parameterInfo, context) => context.ResolveNamed<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex1)))
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex1)
                .InstancePerLifetimeScope();

            // Second reel slot, following the same pattern with holder suffix 8 and the Index2
            // name.
            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(new TypedParameter(typeof(int), 0))
                .WithParameter(new ResolvedParameter((parameterInfo, context) => parameterInfo.ParameterType == typeof(ISlotStickyPositionCalculator),
                    (parameterInfo, context) => context.ResolveNamed<ISlotStickyPositionCalculator>(StickyDoubleReSpins)))
                .WithParameter(new TypedParameter(typeof(string), "sticky_icons_holder_8"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex2)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>()
                .AsSelf()
                .WithParameter(new TypedParameter(typeof(int), 8))
                .WithParameter(new ResolvedParameter((parameterInfo, context) => parameterInfo.ParameterType == typeof(IIconMovementController),
                    (parameterInfo, context) => context.ResolveNamed<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex2)))
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex2)
                .InstancePerLifetimeScope();

            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(new TypedParameter(typeof(int), 0))
                .WithParameter(new ResolvedParameter((parameterInfo, context) => parameterInfo.ParameterType == typeof(ISlotStickyPositionCalculator),
                    (parameterInfo, context) => context.ResolveNamed<ISlotStickyPositionCalculator>(StickyDoubleReSpins)))
                .WithParameter(new TypedParameter(typeof(string), "sticky_icons_holder_9"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex3)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>()
                .AsSelf()
                .WithParameter(new TypedParameter(typeof(int), 9))
                .WithParameter(new ResolvedParameter((parameterInfo, context) => parameterInfo.ParameterType == typeof(IIconMovementController),
                    (parameterInfo, context) => context.ResolveNamed<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex3)))
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex3)
                .InstancePerLifetimeScope();

            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(new TypedParameter(typeof(int), 0))
                .WithParameter(new ResolvedParameter((parameterInfo, context) => parameterInfo.ParameterType == typeof(ISlotStickyPositionCalculator),
                    (parameterInfo, context) => context.ResolveNamed<ISlotStickyPositionCalculator>(StickyDoubleReSpins)))
                .WithParameter(new TypedParameter(typeof(string), "sticky_icons_holder_10"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex4)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>()
                .AsSelf()
                .WithParameter(new TypedParameter(typeof(int), 10))
                .WithParameter(new ResolvedParameter((parameterInfo, context) => parameterInfo.ParameterType == typeof(IIconMovementController),
                    (parameterInfo, context) => context.ResolveNamed<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex4)))
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex4)
                .InstancePerLifetimeScope();

            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(new TypedParameter(typeof(int), 0))
                .WithParameter(new ResolvedParameter((parameterInfo, context) => parameterInfo.ParameterType == typeof(ISlotStickyPositionCalculator),
                    (parameterInfo, context) => context.ResolveNamed<ISlotStickyPositionCalculator>(StickyDoubleReSpins)))
                .WithParameter(new TypedParameter(typeof(string), "sticky_icons_holder_11"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex5)
                .InstancePerLifetimeScope();

            builder.RegisterType<DefaultStickyIconsReelController>()
                .AsSelf()
                .WithParameter(new TypedParameter(typeof(int), 11))
                .WithParameter(new ResolvedParameter((parameterInfo, context) => parameterInfo.ParameterType == typeof(IIconMovementController),
                    (parameterInfo, context) => context.ResolveNamed<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex5)))
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex5)
                .InstancePerLifetimeScope();

            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(new TypedParameter(typeof(int), 0))
                .WithParameter(new ResolvedParameter((parameterInfo, context) => parameterInfo.ParameterType == typeof(ISlotStickyPositionCalculator),
                    (parameterInfo, context) => context.ResolveNamed<ISlotStickyPositionCalculator>(StickyDoubleReSpins)))
                .WithParameter(new TypedParameter(typeof(string), "sticky_icons_holder_12"))
                .Named<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex6)
                .InstancePerLifetimeScope();

            // Last reel controller, with int 12. As the last AsSelf registration of this type, it
            // is the one returned when the type is resolved without a name.
            builder.RegisterType<DefaultStickyIconsReelController>()
                .AsSelf()
                .WithParameter(new TypedParameter(typeof(int), 12))
                .WithParameter(new ResolvedParameter((parameterInfo, context) => parameterInfo.ParameterType == typeof(IIconMovementController),
                    (parameterInfo, context) => context.ResolveNamed<IIconMovementController>(StickyScatterDoubleReSpinsEngineIndex6)))
                .Named<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex6)
                .InstancePerLifetimeScope();

            #endregion

            #region StickyIcons

            // The lambda lets each argument be picked explicitly. The IStickyIconController named
            // StickyDoubleReSpins is the six-reel composite registered below, and the icon setter
            // is looked up under the name "DoubleReSpins". Resolving this controller throws
            // ComponentNotRegisteredException if any of these arguments has no registration in the
            // container.
            builder.Register(c => new Slot409StickyIconsController(
                    c.ResolveNamed<ISlotReSpinsIconSetter>("DoubleReSpins"),
                    c.Resolve<Slot409StickyPriceProvider>(),
                    c.Resolve<Slot356StickyIconDataProvider>(),
                    c.ResolveNamed<IStickyIconController>(StickyDoubleReSpins),
                    c.Resolve<Slot409IconsConfig>(),
                    c.Resolve<IMachineOpenPopupManager>()))
                .Named<ISlot409StickyIconsController>(StickyDoubleReSpins)
                .InstancePerLifetimeScope();

            // The config's AllStickyIconIndexes is read once, when the provider is created for a
            // scope. It is passed to the constructor together with both response providers.
            builder.Register(c => new Slot356StickyIconDataProvider(
                    c.Resolve<Slot409IconsConfig>().AllStickyIconIndexes,
                    c.Resolve<IResponseProvider<SpinResponse>>(),
                    c.Resolve<IStartGameResponseProvider>()))
                .InstancePerLifetimeScope();

            #endregion

            #region UniteReels

            // The list order fixes the reel order inside the composite: Index1 to Index6, which is
            // reel ints 7 to 12. The composite is registered under StickyDoubleReSpins both as
            // IStickyIconController and as its own type, plus AsSelf. Callers can therefore
            // resolve it by interface name, by concrete name or by plain type, and all three give
            // the same per-scope instance.
            builder.Register(c => new DefaultStickyIconsCompositeReelController(new List<DefaultStickyIconsReelController>
                {
                    c.ResolveNamed<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex1),
                    c.ResolveNamed<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex2),
                    c.ResolveNamed<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex3),
                    c.ResolveNamed<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex4),
                    c.ResolveNamed<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex5),
                    c.ResolveNamed<DefaultStickyIconsReelController>(StickyScatterDoubleReSpinsEngineIndex6)
                }))
                .Named<IStickyIconController>(StickyDoubleReSpins)
                .Named<DefaultStickyIconsCompositeReelController>(StickyDoubleReSpins)
                .AsSelf()
                .InstancePerLifetimeScope();

            #endregion
        }
    }
}
