/*
 * Plays the win sound while every paying line blinks through the config's iterations. It then
 * stops the sound and runs one more blink step that frames the icons paying without a line (index
 * 0), with the win sound again.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>A bonus win: the paying lines blink with the win sound, then the bonus icons are framed and play.</summary>
    public class BonusLineAction : LineActionBase
    {
        protected readonly List<int> BonusIcons;

        public BonusLineAction(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation,
            ISoundPlayerWrapper winSound, List<int> bonusIcons)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, winSound)
        {
            // A null list becomes empty, so code reading BonusIcons needs no null check.
            BonusIcons = bonusIcons ?? new List<int>();
        }

        protected override AbstractIntervalAction Build()
        {
            // Sound gives an empty step when the win sound is null, so the sequence keeps its
            // shape without one.
            return new SequenceInterval(
                Sound(WinSound, true),
                AllLinesBlinkAction(),
                Sound(WinSound, false),
                CreateSingleLineSoundBlinkAction(CreateAnimationItem()));
        }
    }
}
