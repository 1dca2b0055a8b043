/*
 * Builds the component set for a multi-engine slot state machine using Slot409BuilderModule. After
 * the base registration, three shared components are dropped. The main chain then adds the reel
 * engine, scatter handling, landing with a no-delay animator, cash icons, a bowl progressive, fake
 * reels, a slot switcher, background, free spins indicator, anticipation and draw order, and
 * closes with ConfigureMaasComponents. A final chain adds jackpot support and fast spin. Both are
 * keyed by values from SlotFeaturesDependencyConstantsProvider, so the provider decides which
 * jackpot and fast spin feature this slot registers.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.Footer.FastStop;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot367.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot409;
using ZALVETIA.Machines.Slot.Slot.Slot409.CashIcon;
using ZALVETIA.Machines.Slot.Slot.Slot409.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot409.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot409.Module;
using ZALVETIA.Machines.Slot.Slot.Slot409.Progressive;
using ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.SocialJackpot;
using ZALVETIA.Machines.Slot.Slot.Slot409.ScatLogic;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Fixes the multi-engine builder base to Slot409BuilderModule; it keeps no fields.
    /// </summary>
    public class Slot409Builder : MultiEngineGameStateMachineIocBuilder<Slot409BuilderModule>
    {
        public Slot409Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        /// <summary>
        /// Order of work: base defaults, removals, the main component chain, then jackpots and fast
        /// spin in one statement.
        /// </summary>
        protected override void AddComponentsInternal()
        {
            // Runs first so that the removals below apply to the list the base has already filled.
            base.AddComponentsInternal();

            // CommonWildActivatorComponent, AnticipatorsActivatorComponent and StartBonusComponent
            // are removed; AnticipationComponent is added later in the main chain.
            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<StartBonusComponent>();

            // The landing animator variant without delay is inserted right after
            // LandedIconComponent, so it has to follow that component's addition.
            Bootstrapper.AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                    .AddComponent<OutOfCoinsComponent>()
                    .AddComponent<PaytablePopupComponent>()
                    .AddComponent<Slot409ScatterExecutionComponent>()
                    .AddComponent<LandedIconComponent>()
                    .AddComponent<DefaultSlotFastStopComponent>()
                    .InsertAfter<Slot367CompositeLandingAnimatorComponentWithoutDelay, LandedIconComponent>()
                    .AddComponent<Slot409CashIconsComponent>()
                    .AddComponent<Slot409BowlProgressiveComponent>()
                    .AddComponent<InfoTooltipComponent>()
                    .AddComponent<Slot409TotalWinAnimationComponent>()
                    .AddComponent<Slot409FakeReelsComponent>()
                    .AddComponent<Slot409FakeReelInitializeComponent>()
                    .AddComponent<Slot409SlotSwitcherComponent>()
                    .AddComponent<CustomBackgroundComponent>()
                    .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                    .AddComponent<CustomFreeSpinsIndicatorComponent>()
                    .AddComponent<AnticipationComponent>()
                    .AddComponent<Slot409SjPanelAnticipationComponent>()
                    .AddComponent<MultiEngineIconsDrawOrderComponent>()
                    .ConfigureMaasComponents();

            // Fast spin is chained onto the jackpot statement here, so it is registered right
            // after the social jackpot. The jackpot constant is looked up in
            // JackpotDependencyConstantsProviders under NamedJackpot.MeowWheelJackpot, the same
            // key the Slot408 builder uses.
            Bootstrapper
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents(SlotFeaturesDependencyConstantsProvider.JackpotDependencyConstantsProviders[NamedJackpot.MeowWheelJackpot].JackpotDependencyConstant)
                .AddDefaultFastSpinComponents(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType);
        }
    }
}
