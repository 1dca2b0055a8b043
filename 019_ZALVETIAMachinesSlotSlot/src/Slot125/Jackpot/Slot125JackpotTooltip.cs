/*
 * Picks the jackpot tooltip's show and hide animations by asking the denomination panel whether
 * the mega jackpot is active. Both overrides query the panel each time they are called, so the
 * choice follows the panel's state at that moment, not at construction.
 */
using ZALVETIA.Machines.Slot.CheatArea;
using ZALVETIA.Machines.Slot.Components.JackpotTooltip;
using ZALVETIA.Machines.Slot.Slot.Slot124.Jackpot;
using Evtero.Actions.Interval;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot125.Jackpot
{
    internal class Slot125JackpotTooltip : JackpotTooltip
    {
        private readonly Slot125DenominationPanelComponent _denominationPanel;

        public Slot125JackpotTooltip(Evtero.Game game, Evtero.Components.GameComponent button, Evtero.Components.GameComponent scene, AbstractCheatArea cheatArea, Slot125DenominationPanelComponent denominationPanel) : base(game, button, scene, cheatArea)
        {
            _denominationPanel = denominationPanel;
        }

        protected override AbstractIntervalAction GetTooltipShowAction()
        {
            // When the mega jackpot is inactive, the variants without the mega part are used;
            // _tooltip is inherited from JackpotTooltip.
            if (!_denominationPanel.IsMegaJackpotActive())
            {
                return _tooltip.GetAnimation("show_without_mega");
            }

            return _tooltip.GetAnimation("show");
        }

        protected override AbstractIntervalAction GetTooltipHideAction()
        {
            if (!_denominationPanel.IsMegaJackpotActive())
            {
                return _tooltip.GetAnimation("hide_without_mega");
            }

            return _tooltip.GetAnimation("hide");
        }
    }
}
