/*
 * Respin fake reel data, keyed by an int, where each value is a list of int lists.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.FakeReels.Respins;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Configs
{
    public class Slot417RespinsFakeReelsConfig : IRespinsFakeReelsConfig
    {
        public Dictionary<int, List<List<int>>> ReSpinsFakeReels { get; set; }
    }
}
