using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.FakeReels
{
    /// <summary>The strips a machine's reels show while they spin (its game's, or its feature's where one plays).</summary>
    public interface IFakeReelsProvider
    {
        List<List<int>> GetFakeReels();
    }
}
