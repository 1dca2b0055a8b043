using System.Linq;
using Autofac;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot401.Components;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot424.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot401.Module
{
    /// <summary>
    /// Slot401's game module: its builder adds 424's components (the
    /// multi-engine game, fake reels' recovery, mystery icons, mode switcher, free spins' indicator, the social
    /// jackpot) and 424's module holds the jackpot dependency id 418's overrides, so the module is 424's, with this
    /// machine's social jackpot, background, sticky icons' draw order and fast spin segments and 355's mystery icons' update before a spin. No file holds this
    /// machine's own config, params, conditions or workers: it takes 424's, which read 424's config sections.
    /// </summary>
    public class Slot401MaasBuilderModule : Slot424MaasBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.Register(c => new Slot401CustomBackgroundComponent()).InstancePerLifetimeScope();
            builder.RegisterType<Slot401FastSpinSlotSegmentsHolder>().InstancePerLifetimeScope();
            // 355's mystery icons set before each spin, on 424's fake reels' controller (451's module registers it so).
            builder.RegisterType<Slot355MysteryIconUpdateBeforeSpinComponent>().InstancePerLifetimeScope();
            // The config's priority icons drawn above the others, its wilds (invented as the sticky ones) above all.
            builder.Register(c => new MultiEngineStickyIconsDrawOrderComponent(c.Resolve<Slot424MainConfig>().IconsConfig.PriorityIconIds,
                    c.Resolve<Slot424MainConfig>().IconsConfig.WildIcons.ToArray()))
                .InstancePerLifetimeScope();
        }

        protected override string SetJackpotDependencyId()
        {
            return "Slot401ItsABearJackpot";
        }
    }
}
