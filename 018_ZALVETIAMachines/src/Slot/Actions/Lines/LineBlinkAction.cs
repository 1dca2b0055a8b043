using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ReelsEngine.Lines;
using LinesObject = ZALVETIA.Machines.Core.ReelsSceneObjects.IReelsLinesObject;

namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>
    /// The lines drawn on a machine's line object blinking, as the reels engine blinks its own: each iteration
    /// fades them out and back in, each half taking the blink's duration.
    /// </summary>
    public class LineBlinkAction : BaseAction
    {
        private readonly LinesObject _lineRenderer;
        private readonly float _blinkDuration;
        private readonly int _iterations;
        private readonly bool _untilStopped;

        /// <param name="untilStopped">Whether the lines blink on until the action that holds this one ends (the
        /// iterations then not counted).</param>
        public LineBlinkAction(LinesObject lineRenderer, float blinkDuration, int iterations, bool untilStopped = false)
        {
            _lineRenderer = lineRenderer;
            _blinkDuration = blinkDuration;
            _iterations = iterations;
            _untilStopped = untilStopped;
        }

        protected override AbstractIntervalAction Build()
        {
            return ActionPlans.Line.Blink(new EngineLinesObject(_lineRenderer), _blinkDuration, _untilStopped ? int.MaxValue : _iterations);
        }

        /// <summary>The machine's line object as the reels engine's.</summary>
        private sealed class EngineLinesObject : ReelsEngine.ReelsSceneObjects.IReelsLinesObject
        {
            private readonly LinesObject _lines;

            public EngineLinesObject(LinesObject lines) => _lines = lines;

            public List<ColoringLine> DrawableLines => _lines.DrawableLines;
        }
    }
}
