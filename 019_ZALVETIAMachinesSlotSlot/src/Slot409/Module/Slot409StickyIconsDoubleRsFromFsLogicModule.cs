/*
 * Registers in Autofac the giant sticky-icon components for double re-spins, split into a left
 * side and a right side. Each side pairs a movement controller bound to its own holder name with a
 * StickyIconController that receives it by name. Both sides, together with the reel count from the
 * params config, feed an aggregation controller. That aggregation controller is injected into the
 * giant sticky icons controller, which is exposed under GiantStickyDoubleRs.
 */
using Autofac;
using Autofac.Core;
using Autofac.Features.AttributeFilters;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Shared.Slot.IconsSetter;
using ZALVETIA.Machines.Slot.Slot.Slot356.ReSpins.DoubleReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.GiantReSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
    public class Slot409StickyIconsDoubleRsFromFsLogicModule : global::Autofac.Module
    {
        public const string GiantStickyDoubleRs = "GiantStickyDoubleRs";

        public const string GiantStickyDoubleRsLeft = "GiantStickyDoubleRsLeft";
        public const string GiantStickyDoubleRsRight = "GiantStickyDoubleRsRight";

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // The string fills the holder-name parameter and the int parameter is set to 0. The
            // left and right registrations differ only in these names.
            builder.RegisterType<ReelsAreaIconMovementController>()
                .WithParameter(new TypedParameter(typeof(string), "sticky_icons_giant_left"))
                .WithParameter(new TypedParameter(typeof(int), 0))
                .Named<IIconMovementController>(GiantStickyDoubleRsLeft)
                .InstancePerLifetimeScope();

            // ForNamed passes in the movement controller registered under the same side's name, so
            // the left and right controllers never share one.
            builder.RegisterType<StickyIconController>()
                .Named<IStickyIconController>(GiantStickyDoubleRsLeft)
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(GiantStickyDoubleRsLeft));

            builder.RegisterType<ReelsAreaIconMovementController>()
                .WithParameter(new TypedParameter(typeof(string), "sticky_icons_giant_right"))
                .WithParameter(new TypedParameter(typeof(int), 0))
                .Named<IIconMovementController>(GiantStickyDoubleRsRight)
                .InstancePerLifetimeScope();

            builder.RegisterType<StickyIconController>()
                .Named<IStickyIconController>(GiantStickyDoubleRsRight)
                .InstancePerLifetimeScope()
                .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(GiantStickyDoubleRsRight));

            // No lifetime is set, so Autofac's default applies and each resolve builds a new
            // aggregation controller. The left and right controllers inside it remain per scope.
            builder.Register(c => new Slot409GiantStickyIconAggregationController(
                    c.Resolve<Slot409ParamsConfig>().ReelCount,
                    c.ResolveNamed<IStickyIconController>(GiantStickyDoubleRsLeft),
                    c.ResolveNamed<IStickyIconController>(GiantStickyDoubleRsRight)))
                .Named<IStickyIconController>(GiantStickyDoubleRs);

            // Because this controller is per lifetime scope, the aggregation controller it
            // receives is created once per scope along with it.
            builder.RegisterType<Slot409GiantStickyIconsController>()
                .WithParameter(ResolvedParameter.ForNamed<IStickyIconController>(GiantStickyDoubleRs))
                .Named<ISlot409StickyIconsController>(GiantStickyDoubleRs)
                .AsSelf()
                .InstancePerLifetimeScope();
        }
    }
}
