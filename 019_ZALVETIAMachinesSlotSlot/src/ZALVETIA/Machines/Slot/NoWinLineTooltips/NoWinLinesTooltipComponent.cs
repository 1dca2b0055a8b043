using ZALVETIA.Machines.Slot.Components.JackpotTooltip;

namespace ZALVETIA.Machines.Slot.NoWinLineTooltips
{
    /// <summary>
    /// The tooltip of a slot without win lines (96's): its info button of the slot scene shows the tooltip, and it shows
    /// once as the slot starts (the tooltip framework of JackpotTooltipComponent; the button's name is invented).
    /// </summary>
    public class NoWinLinesTooltipComponent : JackpotTooltipComponent
    {
        public NoWinLinesTooltipComponent() : base("btn_info")
        {
        }
    }
}
