using Evtero.Components;
using ZALVETIA.Machines.Slot.Components.JackpotTooltip;
using ZALVETIA.Machines.Slot.Slot.Slot124.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot125.Jackpot
{
    /// <summary>
    /// Machine 125's jackpot button (its family's "btn_jackpot") and its tooltip, shown with or without the mega jackpot as
    /// the denomination panel tells.
    /// </summary>
    internal class Slot125JackpotTooltipComponent : JackpotTooltipComponent
    {
        private readonly Slot125DenominationPanelComponent _denominationPanel;

        public Slot125JackpotTooltipComponent(Slot125DenominationPanelComponent denominationPanel) : base("btn_jackpot")
        {
            _denominationPanel = denominationPanel;
        }

        protected override JackpotTooltip CreateTooltip(GameComponent button, GameComponent tooltip)
        {
            return new Slot125JackpotTooltip(Game, button, tooltip, MachineEnvironment.CheatArea, _denominationPanel);
        }
    }
}
