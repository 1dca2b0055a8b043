using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors
{
    /// <summary>
    /// Tells whether a reels engine (or a mode of the machine, such as free spins or re-spins) is
    /// active for a response. <paramref name="viewReels"/> are the response's visible icons;
    /// <paramref name="previous"/> may be null.
    /// </summary>
    public interface IActivityEngineDetector
    {
        bool IsActive(List<List<int>> viewReels, SpinResponse current, SpinResponse previous);
    }
}
