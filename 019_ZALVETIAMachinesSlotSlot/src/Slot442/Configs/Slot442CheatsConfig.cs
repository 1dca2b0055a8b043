/*
 * Maps int keys to lists of strings for reel cheats, and starts empty.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Configs
{
    public class Slot442CheatsConfig
    {
        public Dictionary<int, List<string>> ReelCheats { get; set; } = new Dictionary<int, List<string>>();
    }
}
