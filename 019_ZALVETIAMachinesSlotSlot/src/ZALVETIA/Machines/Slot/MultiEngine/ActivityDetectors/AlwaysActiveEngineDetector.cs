using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors
{
    /// <summary>Active for every response: an engine that always shows.</summary>
    public class AlwaysActiveEngineDetector : IActivityEngineDetector
    {
        public bool IsActive(List<List<int>> viewReels, SpinResponse current, SpinResponse previous)
        {
            return true;
        }
    }
}
