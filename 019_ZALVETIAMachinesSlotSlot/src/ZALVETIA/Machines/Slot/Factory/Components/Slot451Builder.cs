using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.Comparer;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot451.Components;
using ZALVETIA.Machines.Slot.Slot.Slot451.Module;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Builder for Slot451 (in Slot450Builder's and Slot424Builder's style,
    /// from its factory and the components its modules register), on the multi-engine game state machine base: the common
    /// wild activator, anticipators' activator and start bonus dropped; its regular reels engine, out-of-coins, paytable,
    /// background, cash icons, total win, free spins' counter, sounds, landed icons, fake reels and mystery icons, mode
    /// switcher, anticipation, bowls, scatters' draw order, the MAAS components and fast spin added.
    /// </summary>
    public class Slot451Builder : MultiEngineGameStateMachineIocBuilder<Slot451MaasBuilderModule>
    {
        public Slot451Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();

            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<StartBonusComponent>();

            Bootstrapper
                .AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<Slot451CustomBackgroundComponent>()
                .AddComponent<Slot451CashIconsComponent>()
                .AddComponent<TotalWinAnimationComponentNew>()
                .AddComponent<CustomFreeSpinsIndicatorComponent>()
                .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                .AddComponent<LandedIconComponent>()
                .InsertAfter<CompositeLandingAnimatorComponent, LandedIconComponent>()
                .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .AddComponent<Slot355MysteryIconUpdateAfterSpinComponent>()
                .AddComponent<Slot355MysteryIconUpdateBeforeSpinComponent>()
                .AddComponent<MultiModeSwitcherInitComponent>()
                .AddComponent<AnticipationComponent>()
                .AddComponent<BowlInitializationComponent>()
                .AddComponent<Slot355MultiEngineScatterDrawOrderComponent>()
                .ConfigureMaasComponents();

            Bootstrapper
                .AddDefaultFastSpinComponents(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType);
        }
    }
}
