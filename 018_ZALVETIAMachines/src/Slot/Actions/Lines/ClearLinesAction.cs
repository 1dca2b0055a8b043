using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>Takes every drawn line off the reels.</summary>
    public class ClearLinesAction : BaseAction
    {
        private readonly IReelsLinesObject _lineRenderer;

        public ClearLinesAction(IReelsLinesObject lineRenderer)
        {
            _lineRenderer = lineRenderer;
        }

        protected override AbstractIntervalAction Build()
        {
            return ActionPlans.Line.ClearLines(_lineRenderer);
        }
    }
}
