/*
 * Decides whether a spin is a base respin: it is active only when current.FromStickyIndexes, given
 * the reel count, returns exactly the configured number of entries and the respin counter equals
 * 1.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;

namespace ZALVETIA.Machines.Slot.Slot.Slot204
{
    public class Slot204BaseRespinDetector : IActivityEngineDetector
    {
        private const int BaseRespinTriggerCount = 1;

        private readonly int _countToTrigger;

        public Slot204BaseRespinDetector(int countToTrigger)
        {
            _countToTrigger = countToTrigger;
        }
        
        public bool IsActive(List<List<int>> viewReels, SpinResponse current, SpinResponse previous)
        {
            // The viewReels and previous arguments are not read, and the reel count comes from
            // current.ViewReels.
            var stickyCountMatches = current.FromStickyIndexes(current.ViewReels.Count).Count == _countToTrigger;
            var respinMatches = current.ReSpinCount == BaseRespinTriggerCount;
            
            return stickyCountMatches && respinMatches;
        }
    }
}
