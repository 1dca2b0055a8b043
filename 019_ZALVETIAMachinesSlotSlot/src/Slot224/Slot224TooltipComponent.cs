/*
 * A jackpot tooltip component that uses button "pt_button" unless another id is passed, and shows
 * the tooltip with id "tooltip_bet".
 */
using ZALVETIA.Machines.Slot.Components.JackpotTooltip;

namespace ZALVETIA.Machines.Slot.Slot.Slot224
{
    internal class Slot224TooltipComponent : JackpotTooltipComponent
    {
        public Slot224TooltipComponent(string buttonId="pt_button"):base(buttonId)
        {
        }

        protected override string TooltipId => "tooltip_bet";
    }
}
