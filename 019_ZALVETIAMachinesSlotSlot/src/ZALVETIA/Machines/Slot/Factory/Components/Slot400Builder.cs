/*
 * Builds the component set for a multi-engine slot state machine driven by
 * Slot400MaasBuilderModule. After the base registration, two shared components are removed. One
 * chain then adds the reel engine, popups, landing, sound, counters, cash icons, fake reels and
 * mystery icon updates, much of it reused from the Slot336 and Slot311 slots, and ends with
 * ConfigureMaasComponents. Separate statements then add default and social jackpot support for two
 * named jackpots, and finally the fast spin components for this slot's feature type. Every
 * statement works on the same Bootstrapper, so each one sees the list the previous one left.
 */
using Autofac;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.MadMaxBriefing;
using ZALVETIA.Machines.Shared.MadMaxBriefing.Components;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.OutOfCoins.RewardedCoins;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.Features;
using ZALVETIA.Machines.Shared.Popups.Medals;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.Prize;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Popups.Tips;
using ZALVETIA.Machines.Shared.Popups.TournamentLeaderboardWidget;
using ZALVETIA.Machines.Shared.RespinsSlot;
using ZALVETIA.Machines.Shared.RespinsSlot.Components;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.EventSenders;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.AnticipationReels;
using ZALVETIA.Machines.Shared.Slot.AutostartSpins;
using ZALVETIA.Machines.Shared.Slot.BigWin;
using ZALVETIA.Machines.Shared.Slot.Components;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Components.StarsCollectAnimation;
using ZALVETIA.Machines.Shared.Slot.ContentAssetDownloader;
using ZALVETIA.Machines.Shared.Slot.CreditsCollection.UI;
using ZALVETIA.Machines.Shared.Slot.EventSenders;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.Footer.AutoSpin.SkipButton;
using ZALVETIA.Machines.Shared.Slot.Footer.AutoSpin.SpinCount;
using ZALVETIA.Machines.Shared.Slot.Footer.FastStop;
using ZALVETIA.Machines.Shared.Slot.Footer.Rtp;
using ZALVETIA.Machines.Shared.Slot.Footer.SlotInfo;
using ZALVETIA.Machines.Shared.Slot.Freespins;
using ZALVETIA.Machines.Shared.Slot.HighlightAnimation;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.Theme;
using ZALVETIA.Machines.Shared.Slot.Multipliers;
using ZALVETIA.Machines.Shared.Slot.PurchaseFeature;
using ZALVETIA.Machines.Shared.Slot.ReelsRuntimeData;
using ZALVETIA.Machines.Shared.Slot.RewardReveal;
using ZALVETIA.Machines.Shared.Slot.RewardReveal.CollectionBonusFeature;
using ZALVETIA.Machines.Shared.Slot.RewardReveal.RevealMotions;
using ZALVETIA.Machines.Shared.Slot.ShakeEffects;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotEventSenders;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Shared.Slot.SlotSound;
using ZALVETIA.Machines.Shared.Slot.Sound.BackgroundSoundManaging;
using ZALVETIA.Machines.Shared.Slot.Sound.MultiplierSound;
using ZALVETIA.Machines.Shared.Slot.Switcher;
using ZALVETIA.Machines.Shared.Slot.Switcher.Theme;
using ZALVETIA.Machines.Shared.Slot.Switcher.ViewSwitcher;
using ZALVETIA.Machines.Shared.Slot.TextDataProvidingSystem;
using ZALVETIA.Machines.Shared.Slot.TournamentCurrencyMultiplier;
using ZALVETIA.Machines.Shared.Slot.UIInfoBadges;
using ZALVETIA.Machines.Shared.Slot.UIV3;
using ZALVETIA.Machines.Shared.Slot.Watermarks;
using ZALVETIA.Machines.Shared.Watermarks;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Bootstrapping;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MadMaxBriefing.BonusGame;
using ZALVETIA.Machines.Slot.MadMaxBriefing.BonusGame.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SceneConfigurations;
using ZALVETIA.Machines.Slot.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot336.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot336.Features;
using ZALVETIA.Machines.Slot.Slot.Slot336.Features.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot336.Features.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot336.Features.Jackpot.JackpotPrize;
using ZALVETIA.Machines.Slot.Slot.Slot336.Features.LossLimit;
using ZALVETIA.Machines.Slot.Slot.Slot336.Features.Progression;
using ZALVETIA.Machines.Slot.Slot.Slot336.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot336.ReSpin.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot336.Switcher;
using ZALVETIA.Machines.Slot.Slot.Slot370.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot370.Progressive.Components;
using ZALVETIA.Machines.Slot.Slot.Slot370.Progressive.Views.Popup;
using ZALVETIA.Machines.Slot.Slot.Slot377.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot400;
using ZALVETIA.Machines.Slot.Slot.Slot400.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot400.Modules;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.SlotMultipliers;
using ZALVETIA.Machines.Slot.Watermarks.Slot369.Watermark;
using Evtero.Core;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Ties the multi-engine builder base to Slot400MaasBuilderModule; it holds no fields and only
    /// overrides AddComponentsInternal.
    /// </summary>
    public class Slot400Builder : MultiEngineGameStateMachineIocBuilder<Slot400MaasBuilderModule>
    {
        /// <summary>
        /// Only forwards the bootstrapper; Bootstrapper below is read from the base.
        /// </summary>
        public Slot400Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        /// <summary>
        /// Edits the list in four stages: base defaults, removals, slot-specific components, then
        /// jackpot and fast spin extras.
        /// </summary>
        protected override void AddComponentsInternal()
        {
            // Must run first so that the removals that follow are applied to the list the base has
            // already filled.
            base.AddComponentsInternal();

            // CommonWildActivatorComponent and StartBonusComponent are taken out, and none of the
            // additions below put either back.
            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<StartBonusComponent>();

            // The first addition is the only one passed an argument, 0; the rest take none. Both
            // mystery icon components, after-spin and before-spin, are registered. The chain
            // closes with ConfigureMaasComponents, which is therefore called once every component
            // of this chain has been added.
            Bootstrapper.AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                    .AddComponent<MultiEngineIconsDrawOrderComponent>()
                    .AddComponent<OutOfCoinsComponent>()
                    .AddComponent<StartSlotComponent>()
                    .AddComponent<PaytablePopupComponent>()
                    .AddComponent<InfoTooltipComponent>()
                    .AddComponent<Slot336MaasModeSwitcherComponent>()
                    .AddComponent<LandedIconComponent>()
                    .AddComponent<CompositeLandingAnimatorComponent>()
                    .AddComponent<RandomSlotSoundsComponent>()
                    .AddComponent<AnticipationComponent>()
                    .AddComponent<Slot336FreeSpinsCounterComponent>()
                    .AddComponent<Slot336FreeSpinWinBoxUpdateComponent>()
                    .AddComponent<Slot336ReSpinCounterComponent>()
                    .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                    .AddComponent<ReSpinsStartEventSenderComponent>()
                    .AddComponent<ReSpinsEndEventSenderComponent>()
                    .AddComponent<Slot336CashIconsComponent>()
                    .AddComponent<Slot336ProgressiveFreeSpinsEndedComponent>()
                    .AddComponent<Slot311FakeReelsInitGameUpdateComponent>()
                    .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                    .AddComponent<Slot400MysteryIconUpdateAfterSpinComponent>()
                    .AddComponent<Slot400MysteryIconUpdateBeforeSpinComponent>()
                    .ConfigureMaasComponents();

            // Jackpot support is its own statement after the main chain.
            // AddCommonSocialJackpotComponents is called once, ahead of two
            // AddSocialJackpotComponents calls. Each of those calls takes one string constant, so
            // two social jackpots are registered.
            Bootstrapper
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents("Slot400MegaJackpot")
                .AddSocialJackpotComponents("Slot400BigMeowJackpot");

            // The feature type is written with its full namespace, Slots.Common.FeatureChecker,
            // because this file has no using directive for it; it selects the Slot400 fast spin
            // feature.
            Bootstrapper.AddDefaultFastSpinComponents(Slots.Common.FeatureChecker.FeatureType.Slot400FastSpin);
        }
    }
}
