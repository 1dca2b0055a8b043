using System.Collections.Generic;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>The parameters of a slot whose icons may land stacked: those icons.</summary>
    public interface IStackedIconsSlotParams
    {
        List<IconDescr> StackedIcons { get; }
    }
}
