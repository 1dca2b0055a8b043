/*
 * Win-line presentation for free spins: the prebuilt big-video action plays first, then the win
 * sound, a blink of the lines picked for colouring, and a stop of the sound. A spin without win
 * lines only gets the configured no-win delay.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ZALVETIA.Machines.Slot.LineAllocator;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.BigVideoActions.Lines
{
    using ReelsEngine;

    class FreeSpinLineActionWithBigIcon : FreeSpinLineAction
    {
        /// <summary>
        /// Runs in full before the win sound and the blink.
        /// </summary>
        protected readonly AbstractIntervalAction _bigVideoAction;

        public FreeSpinLineActionWithBigIcon(
            ReelEngine engine,            
            IEnumerable<Line> winLines,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            ISpinConfig config,
            ISoundPlayerWrapper winSound,
            AbstractIntervalAction bigVideoAction
            ) : base(engine, winLines, lineModel, lineRenderer, config, winSound)
        {
            _bigVideoAction = bigVideoAction;
        }

        protected override AbstractIntervalAction Build()
        {
            // With no win lines the method returns at once, before the colouring lines are looked
            // up and before the video plays.
            if (WinLines.Length == 0)
            {
                return new DelayAction(Config.NoWinDelay);
            }

            // The blink gets these lines instead of a plain flag, unlike the auto-spin variant.
            var idLines = GetColoringLines();

            return new SequenceInterval(
                _bigVideoAction,
                new PlaySoundAction(WinSound),
                AllLineBlinkAction(idLines),
                new StopSoundAction(WinSound)
            );
        }
    }
}
