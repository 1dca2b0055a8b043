/*
 * Wires the Slot424 bowl feature into Autofac. It builds two SlotBowlController instances, keyed
 * by the instant-win and re-spin bowl names, and a BowlAggregationController that receives both. A
 * BowlsController then combines the shared BowlConfiguration, the data provider, the aggregator
 * and the same two names. Every registration is per lifetime scope, so within one scope all
 * consumers share these controllers and the single BowlConfiguration. Registration order does not
 * matter, because each lambda resolves its dependencies only when the component is first
 * requested.
 */
using Autofac;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Module
{
    public class Slot424BowlModule : Autofac.Module
    {
        /// <summary>
        /// Both bowl controllers get this same hit animation name. Only their bowl animation name
        /// differs.
        /// </summary>
        const string HitAnimName = "HitAnimNode";
        const string InstantWinBowlName = "InstantWinBowl";
        /// <summary>
        /// The string value, not the field name, serves as both the bowl animation name and the
        /// registration key. Lookups by name must use this exact value.
        /// </summary>
        const string ReSpinBowlName = "ResSpinBowl";

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // Named registration, so this controller is reached only through ResolveNamed with
            // this key. A plain Resolve<SlotBowlController> would not find it.
            builder.Register(c =>
                {
                    return new SlotBowlController(
                        bowlAnimationName: InstantWinBowlName,
                        hitAnimName: HitAnimName,
                        configResolver: c.Resolve<BowlConfiguration>(),
                        sceneProvider: c.Resolve<ISlotSceneProvider>(),
                        framePulse: c.Resolve<Evtero.IFramePulse>());
                })
                .Named<SlotBowlController>(InstantWinBowlName)
                .InstancePerLifetimeScope();

            builder.Register(c =>
                {
                    return new SlotBowlController(
                        bowlAnimationName: ReSpinBowlName,
                        hitAnimName: HitAnimName,
                        configResolver: c.Resolve<BowlConfiguration>(),
                        sceneProvider: c.Resolve<ISlotSceneProvider>(),
                        framePulse: c.Resolve<Evtero.IFramePulse>()
                    );
                })
                .Named<SlotBowlController>(ReSpinBowlName)
                .InstancePerLifetimeScope();

            // The arguments are positional: the instant-win controller comes first and the re-spin
            // controller second. Swapping the keys would swap their roles.
            builder.Register(c =>
                {
                    return new BowlAggregationController(
                        c.ResolveNamed<SlotBowlController>(InstantWinBowlName),
                        c.ResolveNamed<SlotBowlController>(ReSpinBowlName));
                })
                .InstancePerLifetimeScope();

            builder.RegisterType<SlotBowlDataProvider>().InstancePerLifetimeScope();

            builder.RegisterType<BowlInitializationComponent>().InstancePerLifetimeScope();

            // Passes the same two strings that key the named controllers, so they stay in step
            // with the constants above.
            builder.Register(c => new BowlsController(
                    c.Resolve<BowlConfiguration>(),
                    c.Resolve<SlotBowlDataProvider>(),
                    c.Resolve<BowlAggregationController>(),
                    InstantWinBowlName, ReSpinBowlName)
                )
                .InstancePerLifetimeScope();

            // One configuration per scope, shared by both bowl controllers and BowlsController.
            // Changing these values affects all of them at once.
            builder.Register(ctx => new BowlConfiguration() { MaxState = 2, WinAnimationDuration = 3000 })
                .InstancePerLifetimeScope();
        }
    }
}
