using System.Collections.Generic;
using System.Linq;
using Autofac;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Shared.Slot.Progress;
using ZALVETIA.Machines.Shared.Slot.ReelEngineTools;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot261.SpinProgress;
using ZALVETIA.Machines.Slot.Slot.Slot309;
using ZALVETIA.Machines.Slot.Slot.Slot309.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot376.Api;
using ZALVETIA.Machines.Slot.Slot.Slot376.Features.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot376.Features.ViewReels;
using ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet;
using ZALVETIA.Machines.Slot.Slot.Slot376.Model;
using ZALVETIA.Machines.Slot.Slot.Slot376.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot376.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot376.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot384.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Module;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Module
{
    /// <summary>
    /// Slot376's game module: no file holds this machine's
    /// config, params, state machine or workers, so the module is 424's (as 311's, 384's and 401's are), with 376's
    /// fake reels (their free spins' condition on answered spins only, 384's registrar, as 311's), its answers (424's
    /// API and converters, the start read with the bets' progress under way, a spin sent with the progress bar's length
    /// and read with the progress it made and its sticky wilds' replacements), its wild progress by bet (its start step the length's popup), its cash icons and the
    /// components its builder adds beside 424's.
    /// </summary>
    public class Slot376MaasBuilderModule : Slot424MaasBuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterModule<Slot376FakeReelsModule>();
            builder.RegisterType<Slot384ConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();

            builder.RegisterType<Slot376MaasApi>().As<ISlot424MaasApi>().ExternallyOwned();
            builder.RegisterType<Slot376MaasSpinRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376StartGameRouteProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot424MaasProviderRegistrar>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376MaasProviderRegistrar>().As<IProviderRegistrar>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376MaasSpinModelProvider>().As<IResponseProvider<Slot376MaasSpinModel>>().InstancePerLifetimeScope();

            builder.RegisterType<BetManagerProvider>().As<IBetManagerProvider>().InstancePerLifetimeScope();
            builder.RegisterType<ProgressByBetDataProvider>().AsSelf().As<IProgressByBetDataProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376ProgressBarSizeCalculator>().As<IProgressBarSizeCalculator>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376ProgressModelSizeProvider>().As<IProgressModelSizeProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376SpinProgressPanelController<Slot376SpinProgressUiControl>>().As<ISlot376SpinProgressPanelController>().InstancePerLifetimeScope();
            builder.RegisterType<ReelEngineOverlappingIconsController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot309IconsSubstituter>().InstancePerLifetimeScope();
            builder.RegisterType<Slot309ProgressIconsProvider>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376SpinReelProgressController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376StickyWildController>().As<ISlot376StickyWildController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376ViewReelsModifier>().As<ISlot376ViewReelsModifier>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376ProgressController>().As<ISlot376SpinProgressController>().As<ISlot261SpinProgressController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376ProgressPopupController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376ProgressFlowController>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376ProgressComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot376ProgressStartSlotController>().As<IStartSlotController>().InstancePerLifetimeScope();

            builder.Register(c => new Slot376CashIconComponent(
                    c.Resolve<ICashIconsController>(),
                    c.Resolve<Slot424MainConfig>().IconsConfig.CashIcons,
                    c.Resolve<IResponseProvider<Slot424MaasStartGameModel>>()))
                .InstancePerLifetimeScope();

            // What its builder adds beside 424's: its start steps, the icons' draw order, the delay after a stop for the
            // longest of its landings and its background's mode on 424's reels' background (its states invented).
            builder.Register(c => new CustomBackgroundComponent("reel_bg_0", "regular", "free_spins", "re_spins")).InstancePerLifetimeScope();
            builder.RegisterModule<StartSlotPopupModule>();
            builder.RegisterType<MultiEngineIconsDrawOrderComponent>().UsingConstructor().InstancePerLifetimeScope();
            builder.Register(c => new AfterStopDelayComponent(c.Resolve<IEnumerable<ILandingAnimator>>().ToArray())).InstancePerLifetimeScope();
        }

        protected override string SetJackpotDependencyId()
        {
            return "Slot376MegaJackpot";
        }
    }
}
