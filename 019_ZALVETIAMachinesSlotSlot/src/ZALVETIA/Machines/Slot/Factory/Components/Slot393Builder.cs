/*
 * Configures slot 393 on the multi-engine builder, using Slot367MaasBuilderModule and several
 * Slot367 components. After the base registration and three removals, one chain adds reel engine,
 * popups, landing, tooltip, anticipation, draw-order, mode-switch, background, win-animation,
 * free-spin and sound components. It then adds the jackpot components keyed by this slot and ends
 * with ConfigureMaasComponents. No fast-spin components are added.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.AnimMultiReelEngine.Maas;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot367.Components;
using ZALVETIA.Machines.Slot.Slot.Slot367.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot367.Module;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Slot 393 builder.
    /// </summary>
    public class Slot393Builder : MultiEngineGameStateMachineIocBuilder<Slot367MaasBuilderModule>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bootstrapper">Bootstrapper.</param>
        public Slot393Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }

        /// <inheritdoc />
        protected override void AddComponentsInternal()
        {
            // The base runs first, so the removals below act on its set.
            base.AddComponentsInternal();

            #region Remove

            // These are the same three removals as in the 384 and 388 builders.
            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<global::ZALVETIA.Machines.Slot.Components.StartBonusComponent>();

            #endregion

            #region Add

            // The chain closely follows the Slot384 one, but anchors
            // Slot367CompositeLandingAnimatorComponentWithoutDelay after LandedIconComponent in
            // place of CompositeLandingAnimatorComponent. Keep the anchor added before the
            // InsertAfter call. The jackpot key belongs to slot 393 even though the module comes
            // from Slot367.
            Bootstrapper
                .AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                .AddComponent<OutOfCoinsComponent>()
                .AddComponent<PaytablePopupComponent>()
                .AddComponent<StartSlotComponent>()
                .AddComponent<LandedIconComponent>()
                .InsertAfter<Slot367CompositeLandingAnimatorComponentWithoutDelay, LandedIconComponent>()
                .AddComponent<InfoTooltipComponent>()
                .AddComponent<AnticipationComponent>()
                .AddComponent<MultiEngineIconsDrawOrderComponent>()
                .AddComponent<MultiModeSwitcherInitComponent>()
                .AddComponent<Slot367CustomBackgroundComponent>()
                .AddComponent<TotalWinAnimationComponentNew>()
                .AddComponent<CustomFreeSpinsIndicatorComponent>()
                .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents("Slot393MegaJackpot")
                .ConfigureMaasComponents();

            #endregion
        }
    }
}
