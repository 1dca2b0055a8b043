using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Progressive
{
    /// <summary>
    /// Slot311's puzzles over its progressive: each puzzle (a point, from 0) is completed by a step of the start's milestones'
    /// configuration under the progressive's key (the totals that reach each, in order); a puzzle's size is its step less the
    /// one before. No steps told: no puzzle, of size 0, is ever completed.
    /// </summary>
    public class Slot311ProgressiveCalculatorWrapper
    {
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startModel;

        public Slot311ProgressiveCalculatorWrapper(IResponseProvider<Slot424MaasStartGameModel> startModel)
        {
            _startModel = startModel;
        }

        private List<int> Steps =>
            _startModel.Current?.MilestonesConfigurationModel?.MilestonesConfiguration?.TryGetValue(Slot311ProgressiveProvider.MilestoneKey, out var steps) == true
                ? steps
                : new List<int>();

        public int GetSizeByPoint(int point)
        {
            return GetStep(point) - GetStep(point - 1);
        }

        /// <summary>The puzzle the progress fills: the first whose step it has not reached, else the last.</summary>
        public int GetPointByProgress(int progress)
        {
            var steps = Steps;
            var point = steps.FindIndex(step => step > progress);
            return point < 0 ? Math.Max(steps.Count - 1, 0) : point;
        }

        /// <summary>The pieces of the puzzle that the progress holds.</summary>
        public int GetProgressInPoint(int point, int progress)
        {
            return Math.Min(progress - GetStep(point - 1), GetSizeByPoint(point));
        }

        public bool IsPointCompleted(int point, int progress)
        {
            return Steps.Count > 0 && progress >= GetStep(point);
        }

        private int GetStep(int point)
        {
            var steps = Steps;
            return point < 0 || steps.Count == 0 ? 0 : steps[Math.Min(point, steps.Count - 1)];
        }
    }
}
