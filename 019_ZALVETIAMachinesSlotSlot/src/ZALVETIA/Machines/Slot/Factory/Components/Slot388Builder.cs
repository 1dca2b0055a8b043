/*
 * Configures slot 388 on the multi-engine builder with Slot388MaasBuilderModule, largely by
 * reusing components from the Slot361 and Slot355 namespaces. After the base registration and
 * three removals, one chain adds popups, landing, the animated multi-reel engine and start-slot
 * tooltip. It also adds cash and mystery icons, progression, frame, coin, sound, good-fortune,
 * wild-anticipation and win-accumulation components, closing with ConfigureMaasComponents. Jackpot
 * components are registered in a second, separate statement afterwards, and no fast-spin
 * components are added.
 */
using ZALVETIA.Machines.Shared.Common.FullScreenSpinner;
using ZALVETIA.Machines.Shared.Environment.Factory;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Popups.StartSlot.DynamicClose.Component;
using ZALVETIA.Machines.Shared.Slot.Components.AnimMultiReelEngine.Maas;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip.Maas;
using ZALVETIA.Machines.Shared.Slot.Factory;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SoundsComponents;
using ZALVETIA.Machines.Shared.Slot.SpecialFeatures.Films.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot361.Anticipation;
using ZALVETIA.Machines.Slot.Slot.Slot361.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot361.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot361.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot361.GoodFortune;
using ZALVETIA.Machines.Slot.Slot.Slot361.KnightFrame;
using ZALVETIA.Machines.Slot.Slot.Slot361.Progression;
using ZALVETIA.Machines.Slot.Slot.Slot388;
using ZALVETIA.Machines.Slot.Slot.Slot388.Features.Slot388WildActivator;
using ZALVETIA.Machines.Slot.Slot.Slot388.Slot388SocialJackpot;
using ZALVETIA.Machines.Slot.Slot.Slot388.Slot388SocialJackpot.Component;
using ZALVETIA.Machines.Slot.Slot.Slot388.Slot388WildActivator;
using Evtero.Ext;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Slot 388 builder.
    /// </summary>
    public class Slot388Builder : MultiEngineGameStateMachineIocBuilder<Slot388MaasBuilderModule>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bootstrapper">Bootstrapper.</param>
        public Slot388Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }
        
        /// <inheritdoc />
        protected override void AddComponentsInternal()
        {
            // The base runs first, so the removals act on what it registered.
            base.AddComponentsInternal();

            #region Remove

            // These are the same three removals as in the Slot384 builder. The global:: name fixes
            // which StartBonusComponent type is meant.
            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<global::ZALVETIA.Machines.Slot.Components.StartBonusComponent>();

            #endregion

            #region Add

            // InsertAfter anchors on LandedIconComponent from the previous step, so those two
            // calls must stay adjacent and in that order. Unlike Slot384, no reel engine is added
            // with an explicit argument; MaasAnimMultiReelEngineComponent is added partway through
            // the chain instead.
            Bootstrapper
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<LandedIconComponent>()
                .InsertAfter<CompositeLandingAnimatorComponent, LandedIconComponent>()
                .AddComponent<MultiEngineIconsDrawOrderComponent>()
                .AddComponent<AfterStopDelayComponent>()
                .AddComponent<Slot361TotalWinAnimationComponent>()
                .AddComponent<MaasAnimMultiReelEngineComponent>()
                .AddComponent<StartSlotComponent>()
                .AddComponent<DynamicStartSlotTooltipComponent>()
                .AddComponent<Slot361CashIconsComponent>()
                .AddComponent<Slot361MysteryIconUpdateBeforeSpinComponent>()
                .AddComponent<Slot355MysteryIconUpdateAfterSpinComponent>()
                .AddComponent<Slot361ProgressionComponent>()
                .AddComponent<Slot361KnightFrameComponent>()
                .AddComponent<Slot361CoinsComponent>()
                .AddComponent<CustomFreeSpinsIndicatorComponent>()
                .AddComponent<AlternativeAutoSpinsSoundComponent>()
                .AddComponent<ConditionalWelcomeSoundComponent>()
                .AddComponent<Slot361GoodFortuneComponent>()
                .AddComponent<Slot361WildAnticipationInitComponent>()
                .AddComponent<Slot361WinAccumulationComponent>()
                .ConfigureMaasComponents();

            // This separate statement comes after ConfigureMaasComponents, so the jackpot
            // components are registered after that step. In the Slot384 builder they come before
            // it.
            Bootstrapper
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents("Slot388MegaJackpot");

            #endregion
        }
    }
}
