/*
 * Builds a three-step sequence on the line renderer: the lines are added to be drawn, blink for
 * the config's blink duration over the given iterations, then are cleared. The short constructor
 * takes the iteration count from the config, while LineActionBase passes 1 for a single blink.
 * With no lines it is a zero-length empty action, so nothing is drawn or cleared.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>The given lines drawn over the reels and blinking, then taken away.</summary>
    public class AllLinesBlinkAction : BaseAction
    {
        private readonly List<ColoringLine> _lines;
        private readonly IReelsLinesObject _lineRenderer;
        private readonly ISpinConfig _config;
        private readonly int _iterations;

        public AllLinesBlinkAction(ReelEngine engine, IEnumerable<ColoringLine> lines, IReelsLinesObject lineRenderer,
            ISpinConfig config) : this(engine, lines, lineRenderer, config, config.BlinkIterations)
        {
        }

        public AllLinesBlinkAction(ReelEngine engine, IEnumerable<ColoringLine> lines, IReelsLinesObject lineRenderer,
            ISpinConfig config, int iterations)
        {
            // Copied into a list here, so a lazy sequence is read once and Build's count check
            // sees a fixed set.
            _lines = lines.ToList();
            _lineRenderer = lineRenderer;
            _config = config;
            _iterations = iterations;
        }

        protected override AbstractIntervalAction Build()
        {
            if (_lines.Count == 0)
                return new EmptyIntervalAction(0);
            return new SequenceInterval(
                ActionPlans.Line.AddLinesToDraw(_lineRenderer, _lines),
                ActionPlans.Line.Blink(_lineRenderer, _config.BlinkDuration, _iterations),
                ActionPlans.Line.ClearLines(_lineRenderer));
        }
    }
}
