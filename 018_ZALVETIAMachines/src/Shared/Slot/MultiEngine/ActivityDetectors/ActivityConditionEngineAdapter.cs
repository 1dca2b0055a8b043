/*
 * Lets a response condition decide whether an engine of a multi-engine slot is active, by passing
 * the detector's call on to the condition with the current and previous spin responses.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine.ActivityDetectors
{
    /// <summary>
    /// An engine active while a response condition holds on the current and the previous spin.
    /// </summary>
    public class ActivityConditionEngineAdapter : IActivityEngineDetector
    {
        private readonly IResponseCondition<SpinResponse> _condition;

        public ActivityConditionEngineAdapter(IResponseCondition<SpinResponse> condition)
        {
            _condition = condition;
        }

        public bool IsActive(List<List<int>> viewReels, ReelsEngine.BaseGame.ReelNetAPI.SpinResponse current,
            ReelsEngine.BaseGame.ReelNetAPI.SpinResponse previous)
        {
            // The view reels are not used. Each response is cast with as, so a response that is
            // not the machines' core SpinResponse reaches the condition as null.
            return _condition.IsSatisfied(current as SpinResponse, previous as SpinResponse);
        }
    }
}
