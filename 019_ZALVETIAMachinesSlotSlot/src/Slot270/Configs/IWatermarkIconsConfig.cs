using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot270.Configs
{
    /// <summary>The icons that take a watermark away where they land, and whether the slot opens with its watermarks.</summary>
    public interface IWatermarkIconsConfig
    {
        IList<int> WatermarkIcons { get; }

        bool IsShowWatermarksOnSlotStart { get; }
    }
}
