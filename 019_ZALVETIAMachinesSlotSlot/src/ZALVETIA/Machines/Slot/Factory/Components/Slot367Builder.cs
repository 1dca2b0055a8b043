/*
 * Assembles the component list for one multi-engine slot machine whose module type is fixed to
 * Slot367MaasBuilderModule. After the base defaults are registered, it removes three shared
 * components. It then builds one chain that adds the reel engine, popups, landing, anticipation,
 * background, win animation, indicator and sound components, and ends with the jackpot setup. The
 * class has no type parameter, so a subclass cannot swap the module.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot367.Components;
using ZALVETIA.Machines.Slot.Slot.Slot367.Landing;
using ZALVETIA.Machines.Slot.Slot.Slot367.Module;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot367Builder : MultiEngineGameStateMachineIocBuilder<Slot367MaasBuilderModule>
    {
        public Slot367Builder(SlotBootstrapper bootstrapper) : base(bootstrapper) { }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();
            Bootstrapper.RemoveComponent<CommonWildActivatorComponent>()
                    .RemoveComponent<AnticipatorsActivatorComponent>()
                    .RemoveComponent<StartBonusComponent>();

            // The jackpot calls sit at the end of this same chain, so ConfigureMaasComponents runs
            // after every other addition in the method.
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
                .AddComponent<Slot367CustomBackgroundComponent>()
                .AddComponent<SlotCommon.TotalWinAnimationComponentNew>()
                .AddComponent<CustomFreeSpinsIndicatorComponent>()
                .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents(jackpotInfoName: "Slot367MegaJackpot")
                .ConfigureMaasComponents()
                ;
        }
    }
}
