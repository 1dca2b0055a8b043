/*
 * Loads the Slot311 configuration once per lifetime scope and registers each of its sections as a
 * separate service. Every section lambda resolves the same scoped Slot311Config, so all sections
 * in a scope come from one load. That load is keyed by the slot id current when it is first
 * resolved.
 */
using Autofac;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot282.Regular;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.LandingIcons;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.MiniGame;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.Puzzle;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.ScatterIcons;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.StackedIcons;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Modules
{
    public class Slot311ConfigModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // CurrentSlotId is read only at the first resolution in a scope, so a later change
            // within that scope does not reload the config.
            builder.Register(c => c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot311Config>(c.Resolve<ICurrentSlotIdStorage>().CurrentSlotId))
                .InstancePerLifetimeScope();

            // One StackedIcons object answers for its own type and both interfaces, so Slot282
            // consumers and the Slot311 exclusion logic see identical settings.
            builder.Register(c => c.Resolve<Slot311Config>().StackedIcons)
                .AsSelf()
                .As<ISlot282StackedIconsConfig>()
                .As<ISlot311ExceptStackedIconsConfig>()
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot311Config>().ScatterIcons)
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot311Config>().FakeReels)
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot311Config>().Puzzle)
                .InstancePerLifetimeScope();

            builder.Register(c => c.Resolve<Slot311Config>().MiniGame)
                .InstancePerLifetimeScope();

            // LandingIcons is exposed only through ILandingIconsConfig. The other sections are
            // registered only as the type of the property they come from.
            builder.Register(c => c.Resolve<Slot311Config>().LandingIcons)
                .As<ILandingIconsConfig>()
                .InstancePerLifetimeScope();
        }
    }
}
