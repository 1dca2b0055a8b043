using System.Linq;
using Autofac;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.Controller;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot377.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot390.Components;
using ZALVETIA.Machines.Slot.Slot.Slot390.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot409.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot409.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot390.Module
{
    /// <summary>
    /// Slot390's game module. Machine 409 is of 390's
    /// family (it registers 390's fast spin configuration and its answers carry 390's re-spins' mode), and no file holds
    /// 390's own config, params, routes, conditions or workers, so the module is 409's, with what 390's builder adds:
    /// its free spins' counter, sounds and reels at rest, the start popup, 377's total win, the cash icons (409's
    /// scatters' chests), the mode switcher's start, the delay after a stop, the fake reels at the game's start and the
    /// welcome sound; its family's conditions (430's state machine reads them) and its social jackpot's item under the name
    /// its builder's social jackpot component looks it up by.
    /// </summary>
    public class Slot390BuilderModule : Slot409BuilderModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterModule<StartSlotPopupModule>();
            builder.RegisterModule<CustomFreeSpinsIndicatorModule>();
            builder.RegisterType<Slot390FreeSpinIndicatorComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot390SoundComoponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot390ReelsIdleComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot377TotalWinAnimationComponent>().InstancePerLifetimeScope();
            builder.Register(c => new CashIconsComponent(c.Resolve<ICashIconsController>(), c.Resolve<Slot409IconsConfig>().AllScatIcons.ToList()))
                .InstancePerLifetimeScope();
            builder.RegisterType<MultiModeSwitcherInitComponent>().InstancePerLifetimeScope();
            builder.Register(c => new CompositeLandingAnimatorComponent(new ILandingAnimator[0])).InstancePerLifetimeScope();
            builder.Register(c => new AfterStopDelayComponent()).InstancePerLifetimeScope();
            builder.RegisterType<Slot311FakeReelsInitGameUpdateComponent>().InstancePerLifetimeScope();
            builder.RegisterType<ConditionalWelcomeSoundComponent>().InstancePerLifetimeScope();
            builder.RegisterType<Slot390ConditionRegistrar>().As<IConditionRegistrar>().InstancePerLifetimeScope();
            var social = SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.Social].JackpotDependencyConstant;
            builder.Register(c => c.ResolveNamed<SocialJackpotItemController>(social))
                .Named<SocialJackpotItemController>(GetSocialJackpotConstant())
                .InstancePerLifetimeScope();
        }

        /// <summary>The social jackpot's name, as the machine's builder gives it to its social jackpot component.</summary>
        protected virtual string GetSocialJackpotConstant()
        {
            return "Slot390MegaJackpot";
        }
    }
}
