/*
 * Builds the Slot382 machine from the Slot137Builder setup, swapping most of its sticky-icon,
 * cash, jackpot and background pieces for components taken from Slot204, Slot287 and Slot199, plus
 * its own background. AddComponentsInternal adds the new components and the reel-engine, state and
 * transition components. It then repositions two sticky-icon components and removes five Slot137
 * components. Last, it registers sounds, respin restore and the jackpot set.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Slot.Slot.Slot204.Icon.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot204.Icon.Sticky.Control;
using ZALVETIA.Machines.Slot.Slot.Slot137;
using ZALVETIA.Machines.Slot.Slot.Slot137.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot287.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot287.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot204.Icon;
using ZALVETIA.Machines.Slot.Slot.Slot287.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot199.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot382.Background;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot382Builder : Slot137Builder<Slot382BuilderModule>
    {
        public Slot382Builder(SlotBootstrapper componentCollection) : base(componentCollection)
        {
        }

        protected override void AddComponentsInternal()
        {
            base.AddComponentsInternal();

            Bootstrapper
                .AddComponent<Slot204OverlayStickyIconComponent<Slot204RegularStickyIconControl>>()
                .AddComponent<Slot287GiantStickyIconComponent>()
                .AddComponent<Slot287FreeSpinsPanelComponent>()
                .AddComponent<Slot287ProgressPanelComponent>()
                .AddComponent<Slot204DimmedIconsComponent>()
                .AddComponent<Slot287StickyIconComponent>()
                .AddComponent<Slot287IconsCashComponent>()
                .AddComponent<Slot287GiantIconComponent>();

            // Adds the reel-engine, state and transition components on top of the Slot137 setup.
            Bootstrapper
                .AddComponent<MultiEngineDefaultReelEngineComponent>()
                .AddComponent<StateMachineStateComponent>()
                .AddComponent<TransitionComponent>();

            // Both moves use Slot137StickyIconComponent as the anchor, so they must run before it
            // is removed below; the two new sticky-icon components end up where it sat in the
            // order.
            Bootstrapper
                .MoveBefore<Slot204OverlayStickyIconComponent<Slot204RegularStickyIconControl>, Slot137StickyIconComponent>()
                .MoveBefore<Slot287GiantStickyIconComponent, Slot137StickyIconComponent>();

            // Leaves no Slot137 jackpot, jackpot tooltip, sticky-icon, cash-icon or free-spin
            // background component; the jackpot is registered again below through the default and
            // social jackpot calls.
            Bootstrapper
                .RemoveComponent<Slot137JackpotTooltipComponent>()
                .RemoveComponent<Slot137StickyIconComponent>()
                .RemoveComponent<Slot137IconsCashComponent>()
                .RemoveComponent<Slot137JackpotComponent>()
                .RemoveComponent<Slot137FreeSpinBackgroundComponent>();

            // Registers the Slot382MegaJackpot social jackpot after the default and common jackpot
            // parts, in the same chain as the sound and background components.
            Bootstrapper
                .AddComponent<Slot287RespinsRestoreComponent>()
                .AddComponent<Slot199RandomSlotSoundsComponent>()
                .AddComponent<WelcomeSoundComponent>()
                .AddComponent<Slot382CustomBackgroundComponent>()
                .AddDefaultJackpotComponents()
                .AddCommonSocialJackpotComponents()
                .AddSocialJackpotComponents("Slot382MegaJackpot");
        }
    }
}
