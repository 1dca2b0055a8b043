/*
 * Configures the component set for slot 384 on the multi-engine state-machine builder, with
 * Slot384MaasBuilderModule as its module. AddComponentsInternal first lets the base register its
 * components. It then removes three components and chains a long run of reel, popup, landing,
 * fake-reel, sound and jackpot registrations, ending with ConfigureMaasComponents. Fast-spin
 * registration comes last, and its feature type is looked up through services resolved from the
 * bootstrapper.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Factory;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot384;
using ZALVETIA.Machines.Slot.Slot.Slot384.Components;
using ZALVETIA.Machines.Slot.Slot.Slot384.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot384.Module;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Slot 384 builder.
    /// </summary>
    public class Slot384Builder : MultiEngineGameStateMachineIocBuilder<Slot384MaasBuilderModule>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bootstrapper">Bootstrapper.</param>
        public Slot384Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }
        
        /// <inheritdoc />
        protected override void AddComponentsInternal()
        {
            // The inherited registrations run before anything below, so the removals and additions
            // act on the component set as the base left it.
            base.AddComponentsInternal();

            #region Remove

            // The global:: qualified name fixes which StartBonusComponent type is removed,
            // whatever other types of that name the usings bring into scope.
            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<global::ZALVETIA.Machines.Slot.Components.StartBonusComponent>();

            #endregion

            #region Add

            // InsertAfter names LandedIconComponent as its anchor, and that component is added on
            // the step just before, so keep those two calls together and in this order. The string
            // passed to AddSocialJackpotComponents is this slot's own jackpot key.
            Bootstrapper
                .AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<StartSlotComponent>()
                .AddComponent<LandedIconComponent>()
                .InsertAfter<CompositeLandingAnimatorComponent, LandedIconComponent>()
                .AddComponent<AnticipationComponent>()
                .AddComponent<InfoTooltipComponent>()
                .AddComponent<MultiEngineIconsDrawOrderComponent>()
                .AddComponent<MultiModeSwitcherInitComponent>()
                .AddComponent<AfterStopDelayComponent>()
                .AddComponent<TotalWinAnimationComponentNew>()
                .AddComponent<CustomFreeSpinsIndicatorComponent>()
                .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                .AddComponent<Slot311FakeReelsInitGameUpdateComponent>()
                .AddComponent<Slot384UpdateFakeReelsBeforeSpinComponent>()
                .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .AddComponent<Slot384CustomBackgroundComponent>()
                .AddComponent<ConditionalWelcomeSoundComponent>()
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents("Slot384MegaJackpot")
                .ConfigureMaasComponents();

            #endregion

            #region Fast Spin

            // The fast-spin feature type is not fixed here. Slot384FastSpinSlotSegmentsHolder maps
            // the current slot id, read from ICurrentSlotIdStorage, to a feature type, and
            // AddDefaultFastSpinComponents receives that result. Both services are resolved at
            // this point, so they must be resolvable by the time AddComponentsInternal runs.
            Bootstrapper.AddDefaultFastSpinComponents(Bootstrapper.Resolve<Slot384FastSpinSlotSegmentsHolder>()
                .GetFeatureType(Bootstrapper.Resolve<ICurrentSlotIdStorage>().CurrentSlotId));

            #endregion
        }
    }
}
