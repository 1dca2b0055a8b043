/*
 * Wires four bowl controllers, keyed blue, red, yellow and multiplier, together with the objects
 * that consume them. Each SlotBowlController is registered under its own key and receives that
 * name, a shared hit animation name, the bowl configuration, the scene provider and the frame
 * pulse. BowlAggregationController gets the four controllers resolved by key in a fixed order.
 * BowlsController gets that aggregation plus the same four names as a string array. Every
 * registration is per lifetime scope, so within one scope each key yields a single controller
 * instance.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot451.Bowls;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Module
{
    /// <summary>
    /// Module class for bonus icons into all considerable bowls.
    /// </summary>
    public class Slot451BowlModule : Autofac.Module
    {
        /// <summary>
        /// Every bowl controller receives this one animation name, so changing it changes all four
        /// bowls at once.
        /// </summary>
        private const string HitAnimName = "hit_anim";

        protected override void Load(
            ContainerBuilder builder
        )
        {
            base.Load(builder);
            
            #region Bowl

            // The bowl name appears twice, as the constructor argument and as the registration
            // key. Keep them in step when adding or renaming a bowl, because the key is what
            // ResolveNamed below looks up, while the controller itself only sees the argument.
            builder.Register(c => new SlotBowlController(
                                 "blue",
                                 HitAnimName,
                                 c.Resolve<BowlConfiguration>(),
                                 c.Resolve<ISlotSceneProvider>(),
                                 c.Resolve<IFramePulse>()
                             ))
                .Named<SlotBowlController>(
                    "blue"
                )
                .InstancePerLifetimeScope();

            builder.Register(c => new SlotBowlController(
                                 "red",
                                 HitAnimName,
                                 c.Resolve<BowlConfiguration>(),
                                 c.Resolve<ISlotSceneProvider>(),
                                 c.Resolve<IFramePulse>()
                             ))
                .Named<SlotBowlController>(
                    "red"
                )
                .InstancePerLifetimeScope();

            builder.Register(c => new SlotBowlController(
                                 "yellow",
                                 HitAnimName,
                                 c.Resolve<BowlConfiguration>(),
                                 c.Resolve<ISlotSceneProvider>(),
                                 c.Resolve<IFramePulse>()
                             ))
                .Named<SlotBowlController>(
                    "yellow"
                )
                .InstancePerLifetimeScope();

            builder.Register(c => new SlotBowlController(
                                 "multiplier",
                                 HitAnimName,
                                 c.Resolve<BowlConfiguration>(),
                                 c.Resolve<ISlotSceneProvider>(),
                                 c.Resolve<IFramePulse>()
                             ))
                .Named<SlotBowlController>(
                    "multiplier"
                )
                .InstancePerLifetimeScope();
            
            // ResolveNamed throws if a key has no registration, so each name listed here needs a
            // matching Named registration above. Because the controllers are per scope, the
            // aggregation holds the same instances that any other ResolveNamed call in that scope
            // returns.
            builder.Register(c => new BowlAggregationController(
                                 new[]
                                 {
                                     c.ResolveNamed<SlotBowlController>("blue"),
                                     c.ResolveNamed<SlotBowlController>("red"),
                                     c.ResolveNamed<SlotBowlController>("yellow"),
                                     c.ResolveNamed<SlotBowlController>("multiplier"),
                                 }
                             ))
                .InstancePerLifetimeScope();

            builder.RegisterType<SlotBowlDataProvider>()
                .InstancePerLifetimeScope();

            builder.RegisterType<BowlInitializationComponent>()
                .InstancePerLifetimeScope();

            // This array repeats the four bowl keys in the same order as the aggregation array.
            // Adding a bowl means updating its Named registration, the aggregation list and this
            // list together.
            builder.Register(c => new BowlsController(
                                 c.Resolve<BowlConfiguration>(),
                                 c.Resolve<SlotBowlDataProvider>(),
                                 c.Resolve<BowlAggregationController>(),
                                 new[]
                                 {
                                     "blue",
                                     "red",
                                     "yellow",
                                     "multiplier"
                                 } 
                             ))
                .InstancePerLifetimeScope();

            builder.RegisterType<Slot451BowlAnimationController>()
                .InstancePerLifetimeScope();

            #endregion
        }
    }
}
