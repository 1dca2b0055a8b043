using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>Takes every drawn line off the reels.</summary>
    public class ClearLinesAction : BaseAction
    {
        private readonly IReelsLinesObject _lineRenderer;
        private readonly ZALVETIA.Machines.Core.ReelsSceneObjects.IReelsLinesObject _drawnLines;

        public ClearLinesAction(IReelsLinesObject lineRenderer)
        {
            _lineRenderer = lineRenderer;
        }

        /// <summary>The lines a MAAS machine's renderer draws (017's, a list of drawn lines) cleared.</summary>
        public ClearLinesAction(ZALVETIA.Machines.Core.ReelsSceneObjects.IReelsLinesObject lineRenderer)
        {
            _drawnLines = lineRenderer;
        }

        protected override AbstractIntervalAction Build()
        {
            return _drawnLines != null
                ? new FuncIntervalAction(() => _drawnLines.DrawableLines.Clear(), true)
                : ActionPlans.Line.ClearLines(_lineRenderer);
        }
    }
}
