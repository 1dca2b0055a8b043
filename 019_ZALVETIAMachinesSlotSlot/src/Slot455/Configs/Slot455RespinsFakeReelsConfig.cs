/*
 * Fake re-spin reel data keyed by an integer, with each value a list of integer lists, read from
 * the ReSpinFakeReelsConfig section.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.FakeReels.Respins;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Configs
{
    public class Slot455RespinsFakeReelsConfig : IRespinsFakeReelsConfig
    {
        public Dictionary<int, List<List<int>>> ReSpinsFakeReels { get; set; }
    }
}
