using ZALVETIA.Machines.Slot.Components.JackpotTooltip;

namespace ZALVETIA.Machines.Slot.Slot.Slot203
{
    /// <summary>
    /// A tooltip of the slot scene on its button, by their ids (213's bag tooltip names its own; the default ids are
    /// invented: no file names them).
    /// </summary>
    internal class Slot203JackpotTooltipComponent : JackpotTooltipComponent
    {
        private readonly string _tooltipId;

        public Slot203JackpotTooltipComponent(string buttonId = "btn_jackpot_tooltip", string tooltipId = "jackpot_tooltip") : base(buttonId)
        {
            _tooltipId = tooltipId;
        }

        protected override string TooltipId => _tooltipId;
    }
}
