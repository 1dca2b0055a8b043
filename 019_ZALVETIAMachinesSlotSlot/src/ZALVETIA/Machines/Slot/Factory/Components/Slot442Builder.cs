/*
 * Sets up the Slot442 machine as a generic multi-engine builder constrained to modules that derive
 * from Slot442MaasBuilderModule and have a parameterless constructor. A non-generic Slot442Builder
 * fixes the module to Slot442MaasBuilderModule. The build runs the base defaults and removes three
 * generic components. It then adds the machine's components in one chain ending in
 * ConfigureMaasComponents, and adds fast-spin components last. Unlike Slot417, Slot424 and
 * Slot450, this builder adds no jackpot components.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.AverageBet.AverageBetInfo;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot417.Indicators;
using ZALVETIA.Machines.Slot.Slot.Slot442.Components;
using ZALVETIA.Machines.Slot.Slot.Slot442.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot442.Module;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot442Builder<T> : MultiEngineGameStateMachineIocBuilder<T>
        where T : Slot442MaasBuilderModule, new()
    {
        public Slot442Builder(SlotBootstrapper bootstrapper) 
            : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // The base registration runs first so the three removals find the components they
            // name.
            base.AddComponentsInternal();

            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<StartBonusComponent>();
            
            // The re-spins indicator is reused from Slot417 and the free-spins recovery from
            // Slot311. Fake-reels updates are split into init-game, before-spin and after-spin
            // components. LandedIconComponent is registered just before the InsertAfter call that
            // names it with CompositeLandingAnimatorComponent.
            Bootstrapper
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<StartSlotComponent>()
                .AddComponent<Slot442CustomBackgroundComponent>()
                .AddComponent<TotalWinAnimationComponentNew>()
                .AddComponent<CustomFreeSpinsIndicatorComponent>()
                .AddComponent<Slot417CustomReSpinsIndicatorComponent>()
                .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                .AddComponent<LandedIconComponent>()
                .InsertAfter<CompositeLandingAnimatorComponent, LandedIconComponent>()
                .AddComponent<Slot442FakeReelsInitGameUpdateComponent>()
                .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .AddComponent<MultiModeSwitcherInitComponent>()
                .AddComponent<InfoTooltipWithButtonCloseComponent>()
                .AddComponent<Slot442FakeReelsUpdateBeforeSpinComponent>()
                .AddComponent<Slot442FakeReelsUpdateAfterSpinComponent>()
                .AddComponent<Slot442CashIconsComponent>()
                .AddComponent<MultiEnginePriorityUpperOrderedLeftToRightDrawOrderComponent>()
                .AddComponent<AverageBetInfoLogicComponent>()
                .ConfigureMaasComponents();

            // The fast-spin feature type is read from SlotFeaturesDependencyConstantsProvider
            // instead of being passed as a literal, so it follows that provider's value.
            Bootstrapper
                .AddDefaultFastSpinComponents(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType);
        }
    }

    /// <summary>
    /// This is the concrete builder, with the module type fixed. It adds nothing of its own.
    /// </summary>
    public class Slot442Builder : Slot442Builder<Slot442MaasBuilderModule>
    {
        public Slot442Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }
    }
}
