using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Configs
{
    /// <summary>
    /// The machine's icons as its action providers read them: its scatter (1) and its wild (2), the ids its slot
    /// parameters give.
    /// </summary>
    public class Slot408IconsConfig
    {
        public List<int> ScatterIcons { get; set; } = new List<int> { 1 };

        public List<int> WildIcons { get; set; } = new List<int> { 2 };
    }
}
