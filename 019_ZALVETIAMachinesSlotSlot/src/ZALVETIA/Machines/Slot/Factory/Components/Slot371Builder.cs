/*
 * Assembles the component list for one multi-engine slot machine that takes most of its feature
 * components from the Slot336 and Slot307 namespaces. After the base defaults, it removes only two
 * shared components and keeps AnticipatorsActivatorComponent. It then adds the start popup, reel
 * engine, draw order, popups and mode switcher, followed by landing, sound and anticipation
 * components. Free-spins and re-spin counters, re-spin event senders and cash icon components come
 * after them. The jackpot setup follows, and the virtual AddFastSpinComponents hook runs last.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.RespinsSlot.EventSenders;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot307.StartSlot;
using ZALVETIA.Machines.Slot.Slot.Slot336.CashIcons;
using ZALVETIA.Machines.Slot.Slot.Slot336.Features;
using ZALVETIA.Machines.Slot.Slot.Slot336.Features.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot336.Features.Progression;
using ZALVETIA.Machines.Slot.Slot.Slot336.ReSpin.Counter;
using ZALVETIA.Machines.Slot.Slot.Slot336.Switcher;
using ZALVETIA.Machines.Slot.Slot.Slot371.Modules;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot371Builder : Slot371Builder<Slot371MaasBuilderModule>
    {
        public Slot371Builder(SlotBootstrapper bootstrapper) : base(bootstrapper) { }
    }

    public class Slot371Builder<T> : MultiEngineGameStateMachineIocBuilder<T>
        where T : Slot371MaasBuilderModule, new()
    {
        public Slot371Builder(SlotBootstrapper bootstrapper) : base(bootstrapper) { }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();
            Bootstrapper.RemoveComponent<CommonWildActivatorComponent>()
                    .RemoveComponent<StartBonusComponent>();
                    
            // The start popup here is Slot307StartSlotPopupComponent instead of
            // StartSlotComponent, and the landing animator is added with AddComponent rather than
            // InsertAfter.
            Bootstrapper.AddComponent<Slot307StartSlotPopupComponent>()
                    .AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                    .AddComponent<MultiEngineIconsDrawOrderComponent>()
                    .AddComponent<OutOfCoinsComponent>()
                    .AddComponent<PaytablePopupComponent>()
                    .AddComponent<InfoTooltipComponent>()
                    .AddComponent<Slot336MaasModeSwitcherComponent>()
                    .AddComponent<LandedIconComponent>()
                    .AddComponent<CompositeLandingAnimatorComponent>()
                    .AddComponent<SlotCommon.RandomSlotSoundsComponent>()
                    .AddComponent<AnticipationComponent>()
                    .AddComponent<Slot336FreeSpinsCounterComponent>()
                    .AddComponent<Slot336FreeSpinWinBoxUpdateComponent>()
                    .AddComponent<Slot336ReSpinCounterComponent>()
                    .AddComponent<AutoSpinsFreeSpinsSoundComponent>()
                    .AddComponent<ReSpinsStartEventSenderComponent>()
                    .AddComponent<ReSpinsEndEventSenderComponent>()
                    .AddComponent<Slot336CashIconsComponent>()
                    .AddComponent<Slot336ProgressiveFreeSpinsEndedComponent>()
                    ;

            // ConfigureMaasComponents closes the jackpot chain once the Slot371MegaJackpot social
            // jackpot has been added, and the fast-spin hook still follows it.
            Bootstrapper.AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents(jackpotInfoName: "Slot371MegaJackpot")
                .ConfigureMaasComponents()
                ;
            
            AddFastSpinComponents();
        }

        protected virtual void AddFastSpinComponents()
        {
            // Uses the bootstrapper's AddDefaultFastSpinComponents helper with
            // FeatureType.FastSpin rather than registering each fast-spin component by hand, and
            // an override can replace or drop this step.
            Bootstrapper.AddDefaultFastSpinComponents(featureType: FeatureType.FastSpin);
        }
    }
}
