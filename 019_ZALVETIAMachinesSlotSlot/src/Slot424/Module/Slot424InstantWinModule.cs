/*
 * Registers the Slot424 instant-win processor together with the icon-movement and sticky-icon
 * services beside it. These include a movement controller, a Slot424 sticky position calculator, a
 * reel offset provider, and shared and Slot424 sticky-icon controllers, each one instance per
 * lifetime scope.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using ZALVETIA.Machines.Shared.Slot.Components.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot424.InstantWin;
using ZALVETIA.Machines.Slot.Slot.Slot424.StickyIcons;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
    public class Slot424InstantWinModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<Slot424InstantWinProcessor>()
                .InstancePerLifetimeScope();

            // The two TypedParameters are matched by type. "sticky_holder" goes to the string
            // constructor parameter and 0 goes to the int parameter.
            builder.RegisterType<ReelsAreaIconMovementWithCalculatorController>()
                .WithParameter(new TypedParameter(typeof(string), "sticky_holder"))
                .WithParameter(new TypedParameter(typeof(int), 0))
                .As<IIconMovementController>()
                .InstancePerLifetimeScope();
                
            builder.RegisterType<Slot424StickyPositionCalculator>()
                .As<ISlotStickyPositionCalculator>()
                .InstancePerLifetimeScope();
            
            // A lambda registration with two positional holder names and the scene provider. The
            // interface is fully qualified because its namespace is not imported in this file.
            builder.Register(c => new Slot424ReelOffsetProvider(
                    "icons_holder_0",
                    "icons_holder_4",
                    c.Resolve<ZALVETIA.Machines.Slot.Scene.ISlotSceneProvider>()))
                .InstancePerLifetimeScope();

            // The shared controller is reachable through IStickyIconController. The Slot424
            // controllers below have no As<> calls, so they resolve only by their concrete types.
            builder.RegisterType<StickyIconController>()
                .As<IStickyIconController>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot424StickyIconsController>()
                .InstancePerLifetimeScope();
            
            builder.RegisterType<Slot424StickyAnimationController>()
                .InstancePerLifetimeScope();

        }
    }
}
