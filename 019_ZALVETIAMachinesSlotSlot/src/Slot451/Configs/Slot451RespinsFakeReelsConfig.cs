/*
 * Holds respin fake reel data keyed by an int, with each value a list of int lists, for
 * IRespinsFakeReelsConfig.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.FakeReels.Respins;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Configs
{
    public class Slot451RespinsFakeReelsConfig : IRespinsFakeReelsConfig
    {
        public Dictionary<int, List<List<int>>> ReSpinsFakeReels { get; set; }
    }
}
