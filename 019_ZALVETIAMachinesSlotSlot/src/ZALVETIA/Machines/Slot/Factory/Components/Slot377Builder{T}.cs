/*
 * Sets up machine 377's component list on the multi-engine game state machine base, typed by a
 * module class T. The base's AddComponentsInternal fills the bootstrapper first. This override
 * then moves one of those components, removes three of them, and adds its own through a fluent
 * chain. Each call in the chain returns the bootstrapper, so the calls act in the order they are
 * written. The chain ends with the jackpot groups and then ConfigureMaasComponents.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot367.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot377.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot377.Components;
using ZALVETIA.Machines.Slot.Slot.Slot377.FakeReels;
using ZALVETIA.Machines.Slot.Slot.Slot377.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot377.Icons;
using ZALVETIA.Machines.Slot.Slot.Slot377.Module;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// T must be Slot377MaasBuilderModule or derive from it, and it needs a parameterless
    /// constructor.
    /// </summary>
    public class Slot377Builder<T> : MultiEngineGameStateMachineIocBuilder<T> where T : Slot377MaasBuilderModule, new()
    {
        /// <summary>
        /// Only hands the bootstrapper to the base class; all of the machine's setup happens in
        /// AddComponentsInternal.
        /// </summary>
        public Slot377Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        /// <summary>
        /// Three steps run in a fixed order: the base's setup, then the move and removals, then the
        /// additions. Reordering them would leave the later steps without the components they refer
        /// to.
        /// </summary>
        protected override void AddComponentsInternal()
        {
            // Runs first so that every component the move, the removals and InsertAfter refer to
            // is already registered.
            base.AddComponentsInternal();

            // Unlike in Slot376, the footer is moved before the shared parts are removed. Both
            // steps work on parts that the base setup added.
            Bootstrapper
                .MoveBefore<ZALVETIA.Machines.Shared.Slot.SlotControllerBaseInfra.ControllerBaseLauncherComponent, FooterComponent>();

            // The wild activator, anticipators' activator and start bonus from the base are
            // dropped here. The chain below then adds an AnticipationComponent of its own. Its
            // InsertAfter pairs LandedIconComponent with the Slot367 landing animator without
            // delay. The social jackpot components are set up under the name "Slot377MegaJackpot".
            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<StartBonusComponent>();

            // Slot377 uses its own before-spin mystery icon update together with the after-spin
            // update from Slot355.
            Bootstrapper
                .AddComponent<Slot377MysteryIconUpdateBeforeSpinComponent>()
                .AddComponent<Slot355MysteryIconUpdateAfterSpinComponent>()
                .AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<LandedIconComponent>()
                .InsertAfter<Slot367CompositeLandingAnimatorComponentWithoutDelay, LandedIconComponent>()
                .AddComponent<AnticipationComponent>()
                .AddComponent<InfoTooltipComponent>()
                .AddComponent<MultiEngineIconsDrawOrderComponent>()
                .AddComponent<Slot377CustomBackgroundComponent>()
                .AddComponent<Slot377TotalWinAnimationComponent>()
                .AddComponent<CustomFreeSpinsIndicatorComponent>()
                .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                .AddComponent<Slot311FakeReelsInitGameUpdateComponent>()
                .AddComponent<Slot377FreeSpinsRecoveryFakeReelsUpdateComponent>()
                .AddComponent<Slot377CashIconComponent>()
                .AddComponent<Slot377EnumeratorComponent>()
                .AddComponent<CustomFreeSpinsIndicatorComponent>()
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents("Slot377MegaJackpot")
                .ConfigureMaasComponents();
        }
    }
}
