using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.FakeReels.Respins
{
    /// <summary>
    /// A re-spins machine's fake reels: the strips shown while its re-spins run, by the re-spins'
    /// mode.
    /// </summary>
    public interface IRespinsFakeReelsConfig
    {
        Dictionary<int, List<List<int>>> ReSpinsFakeReels { get; }
    }
}
