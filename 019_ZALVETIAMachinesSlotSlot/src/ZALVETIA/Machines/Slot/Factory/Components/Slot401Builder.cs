/*
 * Builds the component set for a multi-engine slot state machine whose module type is left open,
 * so Slot401 variants share the same removals, additions and jackpot setup. The social jackpot
 * constant comes from an overridable method. The fast spin feature type is looked up at build time
 * from the slot id currently stored, so the same code can register different fast spin features
 * for different slot ids.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot401;
using ZALVETIA.Machines.Slot.Slot.Slot401.Components;
using ZALVETIA.Machines.Slot.Slot.Slot401.Module;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// T must derive from Slot401MaasBuilderModule and have a parameterless constructor, as the
    /// new() constraint requires.
    /// </summary>
    public class Slot401Builder<T> : MultiEngineGameStateMachineIocBuilder<T> where T : Slot401MaasBuilderModule, new()
    {
        public Slot401Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // Runs first so that the three removals below act on the list the base has already
            // filled.
            base.AddComponentsInternal();

            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<StartBonusComponent>();

            // CompositeLandingAnimatorComponent is inserted after LandedIconComponent rather than
            // appended, and that insertion sits after LandedIconComponent's own addition in the
            // chain; keep the two in that order.
            Bootstrapper
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<Slot401CustomBackgroundComponent>()
                .AddComponent<TotalWinAnimationComponentNew>()
                .AddComponent<CustomFreeSpinsIndicatorComponent>()
                .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                .AddComponent<LandedIconComponent>()
                .InsertAfter<CompositeLandingAnimatorComponent, LandedIconComponent>()
                .AddComponent<MultiEngineStickyIconsDrawOrderComponent>()
                .AddComponent<Slot311FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .AddComponent<Slot355MysteryIconUpdateAfterSpinComponent>()
                .AddComponent<Slot355MysteryIconUpdateBeforeSpinComponent>()
                .AddComponent<MultiModeSwitcherInitComponent>()
                .AddComponent<AnticipationComponent>()
                .ConfigureMaasComponents();

            // Jackpot support follows the main chain. Its social jackpot constant comes from the
            // virtual method below rather than a literal, so a subclass changes the jackpot
            // without touching this method.
            Bootstrapper
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents(SocialJackpotDependencyConstant());

            // Two resolves happen here, during component setup. ICurrentSlotIdStorage supplies
            // CurrentSlotId, and Slot401FastSpinSlotSegmentsHolder maps that id to the fast spin
            // feature type. Both services have to be resolvable at this point.
            Bootstrapper.AddDefaultFastSpinComponents(Bootstrapper.Resolve<Slot401FastSpinSlotSegmentsHolder>().GetFeatureType(Bootstrapper.Resolve<ICurrentSlotIdStorage>().CurrentSlotId));
        }

        /// <summary>
        /// Subclasses built over another module type can override this to register a different
        /// social jackpot; the default returns the Slot401 constant.
        /// </summary>
        protected virtual string SocialJackpotDependencyConstant()
        {
            return "Slot401ItsABearJackpot";
        }
    }

    /// <summary>
    /// Non-generic form that closes the builder over Slot401MaasBuilderModule itself.
    /// </summary>
    public class Slot401Builder : Slot401Builder<Slot401MaasBuilderModule>
    {
        public Slot401Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }
    }
}
