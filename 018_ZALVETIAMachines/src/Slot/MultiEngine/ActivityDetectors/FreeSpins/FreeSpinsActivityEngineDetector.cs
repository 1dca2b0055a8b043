using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.FreeSpins
{
    /// <summary>
    /// Active while the response has free spins, as the machine counts them elsewhere
    /// (a response with a non-zero CurrentFreeSpins is a free-spin one). viewReels and previous
    /// are ignored.
    /// </summary>
    public class FreeSpinsActivityEngineDetector : IActivityEngineDetector
    {
        public bool IsActive(List<List<int>> viewReels, SpinResponse current, SpinResponse previous)
        {
            return current != null && current.CurrentFreeSpins > 0;
        }
    }
}
