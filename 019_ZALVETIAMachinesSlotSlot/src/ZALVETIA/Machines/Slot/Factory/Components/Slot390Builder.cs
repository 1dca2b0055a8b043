/*
 * Configures slot 390 through a non-generic class that fixes Slot390BuilderModule and a generic
 * class that accepts any module derived from it. AddComponentsInternal runs the base registration
 * and removes four components. It then adds one long chain ending in ConfigureMaasComponents, and
 * registers fast-spin components last. Two virtual methods supply the social jackpot key and the
 * fast-spin feature type, so a derived builder can change them without repeating the chain.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Factory;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.FastSpin;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotEventSenders;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot377.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot390.Components;
using ZALVETIA.Machines.Slot.Slot.Slot390.FastSpin;
using ZALVETIA.Machines.Slot.Slot.Slot390.Module;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Slot 390 builder.
    /// </summary>
    public class Slot390Builder : Slot390Builder<Slot390BuilderModule>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bootstrapper">Bootstrapper.</param>
        public Slot390Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }
    }

    /// <summary>
    /// Slot 390 builder.
    /// </summary>
    public class Slot390Builder<T> : MultiEngineGameStateMachineIocBuilder<T>
        where T : Slot390BuilderModule, new()
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bootstrapper">Bootstrapper.</param>
        public Slot390Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }

        /// <inheritdoc />
        protected override void AddComponentsInternal()
        {
            // The base runs first, so the four removals act on its set.
            base.AddComponentsInternal();

            #region Remove

            // This removes both StartBonusComponent and PopupEventSenderComponent, combining the
            // removals that the 384 and 385 builders make separately.
            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<global::ZALVETIA.Machines.Slot.Components.StartBonusComponent>()
                .RemoveComponent<PopupEventSenderComponent>();

            #endregion

            #region Add

            // InsertAfter anchors on LandedIconComponent, added several steps earlier, so that
            // component must stay ahead of it in the chain. The jackpot key comes from
            // GetSocialJackpotConstant. Here the slot-specific jackpot call precedes
            // AddCommonSocialJackpotComponents, the reverse of the Slot384 order.
            Bootstrapper
                .AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<StartSlotComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<LandedIconComponent>()
                .AddComponent<InfoTooltipComponent>()
                .AddComponent<Slot377TotalWinAnimationComponent>()
                .AddComponent<CashIconsComponent>()
                .AddComponent<MultiEngineIconsDrawOrderComponent>()
                .InsertAfter<CompositeLandingAnimatorComponent, LandedIconComponent>()
                .AddComponent<MultiModeSwitcherInitComponent>()
                .AddComponent<Slot390FreeSpinIndicatorComponent>()
                .AddComponent<AfterStopDelayComponent>()
                .AddComponent<Slot311FakeReelsInitGameUpdateComponent>()
                .AddComponent<Slot390SoundComoponent>()
                .AddComponent<ConditionalWelcomeSoundComponent>()
                .AddComponent<Slot390ReelsIdleComponent>()
                .AddDefaultJackpotComponents()
                .AddSocialJackpotComponents(GetSocialJackpotConstant())
                .AddCommonSocialJackpotComponents()
                .ConfigureMaasComponents();

            #endregion

            #region Fast Spin

            // The feature type comes from GetFastSpinFeatureType, so an override changes which
            // feature type is passed to the default fast-spin registration.
            Bootstrapper.AddDefaultFastSpinComponents(GetFastSpinFeatureType());

            #endregion
        }

        /// <summary>
        /// Casts a Slot390FeatureType member to FeatureType, so the two enums must agree on the
        /// underlying number for the intended feature.
        /// </summary>
        protected virtual FeatureType GetFastSpinFeatureType() =>
            (FeatureType)Slot390FeatureType.Slot390PaytableShortcutFeature;

        /// <summary>
        /// Default jackpot key; override it in a derived builder to register another key with the
        /// same chain.
        /// </summary>
        protected virtual string GetSocialJackpotConstant()
        {
            return "Slot390MegaJackpot";
        }
    }
}
