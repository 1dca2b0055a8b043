using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot282.Regular
{
    /// <summary>The stacked icons' config of the 282 family's regular slot: the wild icons that stack.</summary>
    public interface ISlot282StackedIconsConfig
    {
        List<int> WildIcons { get; }
    }
}
