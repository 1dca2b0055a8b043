using Slots.Common;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.BetEvents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Shows the lines played on the footer whenever the lines or the bet change; a machine whose lines are fixed
    /// shows them once, as the first change gives them.
    /// </summary>
    public class LineCountComponent : ListenerSlotComponent, IListener<BetAndLinesChanged>
    {
        private readonly bool _fixedLines;
        private bool _shown;

        public LineCountComponent(bool fixedLines = false)
        {
            _fixedLines = fixedLines;
        }

        public void Handle(BetAndLinesChanged message)
        {
            if (_fixedLines && _shown)
            {
                return;
            }
            MachineEnvironment.Footer?.SetLinesCount(message.LinesCount);
            _shown = MachineEnvironment.Footer != null;
        }
    }
}
