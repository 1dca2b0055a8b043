using System.Collections.Generic;
using System.Linq;
using Autofac;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot278;
using ZALVETIA.Machines.Slot.Slot.Slot354.StartSlot;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot384.Components;
using ZALVETIA.Machines.Slot.Slot.Slot384.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot384.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Module
{
    /// <summary>
    /// Slot384's game module: its builder adds 424's
    /// components (as 401's, whose module is 424's), so the module is 424's, with 384's server API and answers, its
    /// fake reels' and free spins' modules, its free spins' mode and the mode the player chose, its background and
    /// fast spin segments, its social jackpot and the components its builder adds beside 424's. No file holds this machine's own config sections, params,
    /// conditions or workers: it takes 424's, which read 424's config sections.
    /// </summary>
    public class Slot384MaasBuilderModule : Slot424MaasBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterModule<Slot384MaasModule>();
            builder.RegisterModule<Slot384FakeReelsModule>();
            builder.RegisterModule<Slot384FreeSpinsModule>();
            builder.Register(c => c.Resolve<ISlotConfigManager>().LoadCustomConfig<Slot384BackgroundConfig>(c.Resolve<ICurrentSlotIdStorage>().CurrentSlotId))
                .InstancePerLifetimeScope();
            builder.RegisterType<Slot384ConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384FreeSpinModeProvider>().As<ISlot384FreeSpinModeProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384FreeSpinSelectionProvider>().As<ISlot384FreeSpinSelectionProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384CustomBackgroundComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot384FastSpinSlotSegmentsHolder>().InstancePerLifetimeScope();

            // What its builder adds beside 424's: the start popup (414's), the icons' draw order, the delay after a stop
            // for the longest of its landings and the welcome sound.
            builder.RegisterModule<StartSlotPopupModule>();
            builder.RegisterType<Slot354ShowStartSlotPopupController>().As<ShowStartSlotPopupController>().ExternallyOwned();
            builder.RegisterType<Slot278StartSlotPopupValidator>().As<IStartSlotPopupValidator>().InstancePerLifetimeScope();
            builder.RegisterType<MultiEngineIconsDrawOrderComponent>().UsingConstructor().InstancePerLifetimeScope();
            builder.Register(c => new AfterStopDelayComponent(c.Resolve<IEnumerable<ILandingAnimator>>().ToArray())).InstancePerLifetimeScope();
            builder.RegisterType<ConditionalWelcomeSoundComponent>().InstancePerLifetimeScope();
        }

        protected override string SetJackpotDependencyId()
        {
            return "Slot384MegaJackpot";
        }
    }
}
