/*
 * Assembles the component set for the Slot417 machine on top of the multi-engine state-machine
 * builder, with Slot417MaasBuilderModule as the module type. The single override first lets the
 * base class register its defaults, then takes out three generic components and adds the
 * machine-specific components in one chain that ends in ConfigureMaasComponents. Jackpot and
 * fast-spin components are added last. Every call goes through the shared Bootstrapper, so the
 * order of these chains is the order in which registrations reach it.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.CashIcons;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotControllerBaseInfra;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Shared.Slot.Watermarks;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot417.Components;
using ZALVETIA.Machines.Slot.Slot.Slot417.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot417.Indicators;
using ZALVETIA.Machines.Slot.Slot.Slot417.Module;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot417Builder : MultiEngineGameStateMachineIocBuilder<Slot417MaasBuilderModule>
    {
        public Slot417Builder(SlotBootstrapper bootstrapper) 
            : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // The base defaults are registered first because the RemoveComponent calls below can
            // only act on components that are already in the Bootstrapper.
            base.AddComponentsInternal();

            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<StartBonusComponent>();
            
            // LandedIconComponent is registered just before the InsertAfter call that names it
            // together with CompositeLandingAnimatorComponent. ConfigureMaasComponents closes the
            // chain once all of this machine's components are in place. The fake-reels pieces come
            // from Slot311 and Slot355, and Slot417 adds its own before-spin mystery icon update.
            Bootstrapper
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<Slot417CustomBackgroundComponent>()
                .AddComponent<TotalWinAnimationComponentNew>()
                .AddComponent<Slot417CustomReSpinsIndicatorComponent>()
                .AddComponent<Slot417AutoSpinsFreeSpinsSoundComponent>()
                .AddComponent<LandedIconComponent>()
                .InsertAfter<CompositeLandingAnimatorComponent, LandedIconComponent>()
                .AddComponent<AnticipationComponent>()
                .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .AddComponent<Slot355MysteryIconUpdateAfterSpinComponent>()
                .AddComponent<Slot417MysteryIconUpdateBeforeSpinComponent>()
                .AddComponent<InfoTooltipWithButtonCloseComponent>()
                .AddComponent<CashIconsComponent>()
                .ConfigureMaasComponents();

            // Jackpot components come after ConfigureMaasComponents here. Fast spin is gated on
            // FeatureType.WminRacingImi1281, a value specific to this machine, because other
            // builders pass their own feature type.
            Bootstrapper
                .AddDefaultJackpotComponents()
                .AddDefaultFastSpinComponents(FeatureType.WminRacingImi1281);
        }
    }
}
