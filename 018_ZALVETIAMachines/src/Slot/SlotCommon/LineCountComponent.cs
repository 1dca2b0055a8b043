using Slots.Common;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.BetEvents;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>Shows the lines played on the footer whenever the lines or the bet change.</summary>
    public class LineCountComponent : ListenerSlotComponent, IListener<BetAndLinesChanged>
    {
        public void Handle(BetAndLinesChanged message)
        {
            MachineEnvironment.Footer?.SetLinesCount(message.LinesCount);
        }
    }
}
