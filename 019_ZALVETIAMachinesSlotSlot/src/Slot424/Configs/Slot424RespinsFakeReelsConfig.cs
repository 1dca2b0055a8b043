/*
 * Fake reel strips for re-spins, keyed by integer, each entry being a list of integer lists.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.FakeReels.Respins;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Configs
{
    public class Slot424RespinsFakeReelsConfig : IRespinsFakeReelsConfig
    {
        public Dictionary<int, List<List<int>>> ReSpinsFakeReels { get; set; }
    }
}
