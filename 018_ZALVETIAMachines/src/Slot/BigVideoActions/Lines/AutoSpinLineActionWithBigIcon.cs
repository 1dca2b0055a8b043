/*
 * Win-line presentation for auto spins that plays a prebuilt big-video action before the usual win
 * sound and blinking of all lines. With no win lines it only waits for the configured no-win delay
 * and skips the video.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.BigVideoActions.Lines
{
    class AutoSpinLineActionWithBigIcon : AutoSpinLineAction
    {
        /// <summary>
        /// Interval action given by the caller; it runs first and to its end before the win sound
        /// starts.
        /// </summary>
        protected readonly AbstractIntervalAction _bigVideoAction;

        public AutoSpinLineActionWithBigIcon(ReelEngine engine, IEnumerable<Line> winLines, ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, ISoundPlayerWrapper winSound, AbstractIntervalAction bigVideoAction)
            : base(engine, winLines, lineModel, lineRenderer, config, winSound)
        {
            _bigVideoAction = bigVideoAction;
        }

        protected override AbstractIntervalAction Build()
        {
            if (WinLines.Length == 0)
            {
                // The early return means the big video never plays on a spin with no win lines.
                return new DelayAction(Config.NoWinDelay);
            }

            // The win sound starts after the video and is stopped only once every line has
            // blinked.
            return new SequenceInterval(
                _bigVideoAction,
                new PlaySoundAction(WinSound),
                AllLineBlinkAction(true),
                new StopSoundAction(WinSound)
            );
        }
    }
}
