/*
 * Builds the component set for a multi-engine slot state machine using Slot414MaasBuilderModule.
 * After the base registration, three shared components are removed. One chain then adds the reel
 * engine, popups, landing with the no-delay animator, anticipation, draw order, mode switching,
 * background, total win, free spins indicator and sound. The same chain adds jackpot support for
 * one social jackpot and ends with ConfigureMaasComponents. No fast spin call is made in this
 * builder.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot367.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot414.Background;
using ZALVETIA.Machines.Slot.Slot.Slot414.Module;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Multi-engine builder closed over Slot414MaasBuilderModule; all of its work happens in
    /// AddComponentsInternal.
    /// </summary>
    public class Slot414Builder : MultiEngineGameStateMachineIocBuilder<Slot414MaasBuilderModule>
    {
        public Slot414Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // Runs first so that the removals below act on the list the base has already filled.
            base.AddComponentsInternal();

            // Removal sits after the base call and before every addition, so only base
            // registrations can be affected by it.
            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .RemoveComponent<AnticipatorsActivatorComponent>()
                .RemoveComponent<StartBonusComponent>();

            // MultiEngineDefaultReelEngineComponent is the only addition given the argument 0. The
            // no-delay Slot367 landing animator is inserted after LandedIconComponent, whose
            // addition precedes it. The jackpot components sit inside this chain, before
            // ConfigureMaasComponents, with the Slot414MegaJackpot constant for the social
            // jackpot.
            Bootstrapper.AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                    .AddComponent<OutOfCoinsComponent>()
                    .AddComponent<PaytablePopupComponent>()
                    .AddComponent<StartSlotComponent>()
                    .AddComponent<LandedIconComponent>()
                    .InsertAfter<Slot367CompositeLandingAnimatorComponentWithoutDelay, LandedIconComponent>()
                    .AddComponent<InfoTooltipComponent>()
                    .AddComponent<AnticipationComponent>()
                    .AddComponent<MultiEngineIconsDrawOrderComponent>()
                    .AddComponent<MultiModeSwitcherInitComponent>()
                    .AddComponent<Slot414CustomBackgroundComponent>()
                    .AddComponent<TotalWinAnimationComponentNew>()
                    .AddComponent<CustomFreeSpinsIndicatorComponent>()
                    .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                    .AddDefaultJackpotComponents()
                    .AddCommonSocialJackpotComponents()
                    .AddSocialJackpotComponents("Slot414MegaJackpot")
                    .ConfigureMaasComponents();
        }
    }
}
