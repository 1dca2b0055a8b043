/*
 * Wraps the inherited respin detection with a check from an injected detector. Spins that detector
 * reports as base respins are left out, the first respin is never active, and the last respin is
 * active unless the previous response was a base respin.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.ReSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot204
{
    class Slot204RespinActivityEngineDetector : ReSpinsActivityEngineDetector
    {
        private readonly IActivityEngineDetector _baseRespinDetector;

        public Slot204RespinActivityEngineDetector(IActivityEngineDetector baseRespinDetector)
        {
            _baseRespinDetector = baseRespinDetector;
        }

        private bool IsBaseRespin(SpinResponse response)
        {
            // The base detector gets the response's own view reels and no previous response.
            return _baseRespinDetector.IsActive(response.ViewReels, response, null);
        }

        public override bool IsActive(List<List<int>> viewReels, SpinResponse current, SpinResponse previous)
        {
            // Without a previous response only the current one can be inspected.
            if (previous == null)
            {
                return IsActive(current) && !IsBaseRespin(current);
            }

            if (IsFirstReSpin(current, previous))
            {
                return false;
            }
            
            if (IsLastReSpin(current, previous))
            {
                return !IsBaseRespin(previous);
            }
            
            return IsActive(current) && !IsBaseRespin(previous);
        }
    }
}
