using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Features.FakeReels
{
    /// <summary>The icons each engine of a multi-engine slot shows while it spins (rows of the engine's reels).</summary>
    public interface IMultiEngineFakeReelsProvider
    {
        List<List<int>> GetFakeReels(int index);
    }
}
