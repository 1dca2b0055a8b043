using Evtero;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.Components.JackpotTooltip;

namespace ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip
{
    /// <summary>
    /// An info button's tooltip in a slot scene of the newer version: shown and hidden as the jackpot tooltip is (its
    /// "show" and "hide" animations, closed by the next touch released, the reels' touch area taking no touches
    /// meanwhile).
    /// </summary>
    public class InfoTooltip : JackpotTooltip
    {
        public InfoTooltip(Game game, AbstractButtonNode button, ControlNode tooltip, AbstractCheatArea touchArea)
            : base(game, button, tooltip, touchArea)
        {
        }
    }
}
