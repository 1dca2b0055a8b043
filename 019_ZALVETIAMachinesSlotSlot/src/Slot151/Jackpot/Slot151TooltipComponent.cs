using ZALVETIA.Machines.Slot.Components.JackpotTooltip;

namespace ZALVETIA.Machines.Slot.Slot.Slot151.Jackpot
{
    /// <summary>The jackpot panel's tooltip on its jackpot button, shown as the slot starts outside free spins.</summary>
    internal class Slot151TooltipComponent : JackpotTooltipComponent
    {
        public Slot151TooltipComponent() : base("btn_jackpot")
        {
        }

        protected override bool ShowOnStartCondition => GameStateMachine.Stop.CurrentResponse.FreeSpins.Count == 0;
    }
}
