/*
 * Bonus win presentation that runs, one after another: the prebuilt big-video action, the win
 * sound, a blink of all lines, a stop of the sound and a single-line blink with sound.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.BigVideoActions.Lines
{
    class BonusLineActionWithBigIcon : BonusLineAction
    {
        /// <summary>
        /// Supplied by the caller and always the first step of the series Build returns.
        /// </summary>
        private readonly AbstractIntervalAction _bigVideoAction;

        public BonusLineActionWithBigIcon(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,  ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation, ISoundPlayerWrapper winSound, List<int> bonusIcons, AbstractIntervalAction bigVideoAction)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, winSound, bonusIcons)
        {
            _bigVideoAction = bigVideoAction;
        }

        /// <summary>
        /// Unlike the auto-spin and free-spin variants here, there is no shortcut for zero win
        /// lines, so the video is played on every call.
        /// </summary>
        protected override AbstractIntervalAction Build()
        {
            return new SeriesAction(new List<AbstractIntervalAction>
            {
                _bigVideoAction,
                new PlaySoundAction(WinSound),
                AllLinesBlinkAction(),
                new StopSoundAction(WinSound),
                new SingleLineSoundBlinkAction(Engine, WinLines, CreateAnimationItem(), new int[0], null, LineModel, LineRenderer, Config, Animation, null)
            });
        }
    }
}
