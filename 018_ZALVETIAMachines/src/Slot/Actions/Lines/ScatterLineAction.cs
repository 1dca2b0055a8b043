/*
 * Builds a scatter win as one sequence from the base class's helpers: an optional stop of the spin
 * sound, an optional blink of all lines wrapped in the win sound, and then, on every call, a
 * single-line action made from the base animation item. Which of the first two parts runs depends
 * only on the win lines' LineIndex values, and exactly one of them runs on each call.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions.Sounds;

namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>
    /// A scatter win: the spin sound stops when only scatters pay, the paying lines blink with the win sound, then the
    /// scatter icons are framed and play their animation.
    /// </summary>
    public class ScatterLineAction : LineActionBase
    {
        protected readonly ISoundPlayerWrapper SpinSound;
        protected readonly List<int> ScatterIcons;

        public ScatterLineAction(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation,
            ISoundPlayerWrapper winLinesSound, ISoundPlayerWrapper spinSound, IEnumerable<int> scatterIcons)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, winLinesSound)
        {
            SpinSound = spinSound;
            // A null scatter list becomes an empty one, and ToList makes a new list, so later
            // changes to the caller's sequence do not reach this action.
            ScatterIcons = (scatterIcons ?? Enumerable.Empty<int>()).ToList();
        }

        protected override AbstractIntervalAction Build()
        {
            var actions = new List<AbstractIntervalAction>();
            // All is also true for an empty set, so with no win lines the spin sound is still
            // stopped; with a mix of index-0 and other lines it keeps playing.
            if (WinLines.All(line => line.LineIndex == 0))
                actions.Add(CreateStopSoundAction());
            // This is the exact negation of the All check above, so one of the two branches always
            // runs.
            if (WinLines.Any(line => line.LineIndex != 0))
            {
                actions.Add(Sound(WinSound, true));
                actions.Add(AllLinesBlinkAction());
                actions.Add(Sound(WinSound, false));
            }
            // Added on every path, after whichever branch ran.
            actions.Add(CreateSingleLineSoundBlinkAction(CreateAnimationItem()));
            return new SequenceInterval(actions);
        }

        protected AbstractIntervalAction CreateStopSoundAction()
        {
            return Sound(SpinSound, false);
        }
    }
}
