using ZALVETIA.Machines.Slot.Components.JackpotTooltip;

namespace ZALVETIA.Machines.Slot.Slot.Slot174
{
    /// <summary>
    /// The jackpot panel's button and its tooltip, shown as the slot starts in the base game
    /// only, as 162's and 163's (the button's name, theirs).
    /// </summary>
    internal class Slot174JackpotTooltipComponent : JackpotTooltipComponent
    {
        public Slot174JackpotTooltipComponent() : base("btn_jackpot")
        {
        }

        protected override bool ShowOnStartCondition => GameStateMachine.Stop.CurrentResponse.FreeSpins.Count == 0;
    }
}
