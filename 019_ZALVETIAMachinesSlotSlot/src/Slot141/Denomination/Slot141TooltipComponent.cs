/*
 * Adapts the shared info tooltip for Slot141, binding it to a button that defaults to
 * "btn_jackpot".
 */
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;

namespace ZALVETIA.Machines.Slot.Slot.Slot141.Denomination
{
  internal class Slot141TooltipComponent : InfoTooltipComponent
  {
    public Slot141TooltipComponent(ITouchAreaProvider touchAreaProvider, string buttonId = "btn_jackpot") : base(touchAreaProvider, buttonId)
    {
    }

    /// <summary>
    /// The tooltip shows at start only when the current stop response lists zero free spins.
    /// </summary>
    protected override bool ShowOnStartCondition => GameStateMachine.Stop.CurrentResponse.FreeSpins.Count == 0;
  }
}
