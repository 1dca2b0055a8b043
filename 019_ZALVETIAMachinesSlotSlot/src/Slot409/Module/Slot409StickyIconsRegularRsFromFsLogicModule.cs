/*
 * Registers, via Autofac, a three-step chain for giant sticky icons: a movement controller drawing
 * into sticky_icons_giant_holder, a StickyIconController built on that, and a
 * Slot409GiantStickyIconsController built on the StickyIconController. Each step is one instance
 * per lifetime scope.
 */
using Autofac;
using Autofac.Core;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky.GiantReSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Module
{
        
    public class Slot409StickyIconsRegularRsFromFsLogicModule : Autofac.Module
    {
        /// <summary>
        /// One key names all three services. Autofac keys a named service by name and type
        /// together, so the three do not collide.
        /// </summary>
        public const string GiantStickyRegularRs = nameof(GiantStickyRegularRs);


        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            
            builder.RegisterType<ReelsAreaIconMovementController>()
                .WithParameter(new TypedParameter(typeof(string), "sticky_icons_giant_holder"))
                .WithParameter(new TypedParameter(typeof(int), 0))
                .Named<IIconMovementController>(GiantStickyRegularRs)
                .InstancePerLifetimeScope();

            builder.RegisterType<StickyIconController>()
                .WithParameter(ResolvedParameter.ForNamed<IIconMovementController>(GiantStickyRegularRs))
                .Named<IStickyIconController>(GiantStickyRegularRs)
                .InstancePerLifetimeScope();
            
            // Exposed under the key both as ISlot409StickyIconsController and as its own type, and
            // the two share one instance within a scope.
            builder.RegisterType<Slot409GiantStickyIconsController>()
                .WithParameter(ResolvedParameter.ForNamed<IStickyIconController>(GiantStickyRegularRs))
                .Named<ISlot409StickyIconsController>(GiantStickyRegularRs)
                .Named<Slot409GiantStickyIconsController>(GiantStickyRegularRs)
                .InstancePerLifetimeScope();
        }
        
    }
}
