/*
 * Builds the Slot421 machine on the dynamic state-machine builder with Slot421MaasBuilderModule.
 * After the base defaults are in place, it removes five generic components and moves the
 * controller launcher relative to the footer. It then adds the prize bar, wheel, fake-reels and
 * super free-spins meter components before calling ConfigureMaasComponents. Jackpot components
 * come last, and the social jackpot is keyed to the Major entry of the dependency-constants
 * provider. Unlike the multi-engine builders in this document, it adds no fast-spin components.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotControllerBaseInfra;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Shared.Slot.Watermarks;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot333.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot421.FakeReelsIconAnimation;
using ZALVETIA.Machines.Slot.Slot.Slot421.Module;
using ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar;
using ZALVETIA.Machines.Slot.Slot.Slot421.SuperFreeSpinsMeter;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot421Builder : DynamicGameStateMachineIocBuilder<Slot421MaasBuilderModule>
    {
        public Slot421Builder(SlotBootstrapper bootstrapper) 
            : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // The base call must run first so that the removals and the MoveBefore below find the
            // components they name.
            base.AddComponentsInternal();

            // MoveBefore is chained after the five removals, so it reorders within the already
            // trimmed set. It takes ControllerBaseLauncherComponent and FooterComponent as its
            // type arguments.
            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<BonusAnimationComponent>()
                .RemoveComponent<StartBonusComponent>()
                .RemoveComponent<ScatterAnimationComponent>()
                .MoveBefore<ControllerBaseLauncherComponent, FooterComponent>();
            
            // The WatermarkComponent registered under the name "FakeReelsAnimation" sits directly
            // before Slot421FakeReelsAnimationComponent. The init-game, recovery and make-request
            // fake-reels updates are reused from Slot311 and Slot333 instead of being defined for
            // this machine.
            Bootstrapper
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<LandedIconComponent>()
                .AddComponent<InfoTooltipComponent>()
                .AddComponent<DefaultIconsDrawOrderComponent>()
                .AddNamedComponent<WatermarkComponent>("FakeReelsAnimation")
                .AddComponent<Slot421FakeReelsAnimationComponent>()
                .AddComponent<CustomFreeSpinsIndicatorComponent>()
                .AddComponent<Slot421PrizeBarComponent>()
                .AddComponent<Slot421WheelShowComponent>()
                .AddComponent<Slot311FakeReelsInitGameUpdateComponent>()
                .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .AddComponent<Slot333FakeReelsMakeRequestUpdateComponent>()
                .AddComponent<Slot421SuperFreeSpinsMeterComponent>()
                .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                .ConfigureMaasComponents();

            // The social jackpot constant is not a literal here. It is read from the
            // JackpotDependencyConstantsProviders entry for NamedJackpot.Major, so it follows
            // whatever SlotFeaturesDependencyConstantsProvider holds for that key.
            Bootstrapper
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents(
                    SlotFeaturesDependencyConstantsProvider
                        .JackpotDependencyConstantsProviders[NamedJackpot.Major].JackpotDependencyConstant);
        }
    }
}
