/*
 * Reports an engine as active only when the current response's freeSpinModeId is 1. The view reels
 * and the previous response are ignored.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot158.ProgressActivityDetector
{
    internal class Slot158TwoReelActivityEngineDetector : IActivityEngineDetector
    {
        public bool IsActive(List<List<int>> viewReels, SpinResponse current, SpinResponse previous)
        {
            return current.freeSpinModeId == 1;
        }
    }
}
