/*
 * Defines the Slot424 setup as a generic multi-engine builder whose module type T must derive from
 * Slot424MaasBuilderModule and have a parameterless constructor. A non-generic Slot424Builder
 * fixes T to Slot424MaasBuilderModule itself. AddComponentsInternal runs the base defaults and
 * removes three generic components. It then adds the mega-ways, bowl, mode-switcher and cash-icon
 * components together with the default jackpot set, and finally registers social jackpot and
 * fast-spin components. The social jackpot key comes from the virtual
 * SocialJackpotDependencyConstant, so a subclass can change just that key and keep the rest.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.MegaWays;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Shared.Slot.Watermarks;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot424.Components;
using ZALVETIA.Machines.Slot.Slot.Slot424.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot424.Module;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot424Builder<T> : MultiEngineGameStateMachineIocBuilder<T>
        where T : Slot424MaasBuilderModule, new()
    {
        public Slot424Builder(SlotBootstrapper bootstrapper) 
            : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // The base registration runs first so the RemoveComponent calls below have components
            // to act on.
            base.AddComponentsInternal();

            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<StartBonusComponent>();
            
            // Here AddDefaultJackpotComponents sits inside the main chain, so it runs before
            // ConfigureMaasComponents, whereas Slot417Builder adds it afterwards.
            // LandedIconComponent is registered immediately before the InsertAfter call that names
            // it with CompositeLandingAnimatorComponent.
            Bootstrapper
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<Slot424CustomBackgroundComponent>()
                .AddComponent<Slot424CashIconsComponent>()
                .AddComponent<TotalWinAnimationComponentNew>()
                .AddComponent<CustomFreeSpinsIndicatorComponent>()
                .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                .AddComponent<LandedIconComponent>()
                .InsertAfter<CompositeLandingAnimatorComponent, LandedIconComponent>()
                .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .AddComponent<Slot355MysteryIconUpdateAfterSpinComponent>()
                .AddComponent<Slot424MysteryIconUpdateBeforeSpinComponent>()
                .AddComponent<MultiModeSwitcherInitComponent>()
                .AddComponent<AnticipationComponent>()
                .AddComponent<MegaWaysPanelComponent>()
                .AddComponent<InfoTooltipComponent>()
                .AddComponent<BowlInitializationComponent>()
                .AddDefaultJackpotComponents()
                .ConfigureMaasComponents();

            // The key passed here is the result of the virtual method, taken once each time this
            // method runs. A subclass override therefore decides which social jackpot gets
            // registered.
            Bootstrapper
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents(SocialJackpotDependencyConstant());

            // Fast spin is gated on FeatureType.MegaWaysProgressImi1291 and is added after all
            // jackpot registrations.
            Bootstrapper
                .AddDefaultFastSpinComponents(FeatureType.MegaWaysProgressImi1291);
        }

        /// <summary>
        /// This is the default key for this machine. Override it in a subclass to reuse the whole
        /// setup under another social jackpot constant.
        /// </summary>
        protected virtual string SocialJackpotDependencyConstant()
        {
            return "Slot424MegaJackpot";
        }
    }

    /// <summary>
    /// This is the concrete builder, with the module type fixed. It adds nothing beyond the generic
    /// builder.
    /// </summary>
    public class Slot424Builder : Slot424Builder<Slot424MaasBuilderModule>
    {
        public Slot424Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }
    }
}
