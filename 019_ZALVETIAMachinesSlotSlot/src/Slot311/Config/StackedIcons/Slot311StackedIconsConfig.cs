using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot282.Regular;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Config.StackedIcons
{
    /// <summary>Slot311's stacked icons' section: the wild icons that stack, and the icons left out of its super stacks.</summary>
    public class Slot311StackedIconsConfig : ISlot282StackedIconsConfig, ISlot311ExceptStackedIconsConfig
    {
        public List<int> WildIcons { get; set; } = new List<int>();
    }

    /// <summary>The view of the stacked icons' section that 311's conditional super stack provider reads (nothing in the build reads it).</summary>
    public interface ISlot311ExceptStackedIconsConfig
    {
    }
}
