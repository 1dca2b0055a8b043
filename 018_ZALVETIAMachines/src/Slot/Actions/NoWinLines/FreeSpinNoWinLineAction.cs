/*
 * Builds the free-spin line animation with line coloring taken from NoWinLinesUtils over the
 * visible reels. When the spin has win lines, the inherited animation is placed between a
 * LowSoundAction and a PlaySoundAction on the free-spin sound; with none, the inherited build is
 * returned as is.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.NoWinLines
{
    internal class FreeSpinNoWinLineAction : FreeSpinLineAction
    {
        /// <summary>
        /// Protected so that FreeSpinNoWinLineWildsAction can read the reels, because the base
        /// constructor does not receive them.
        /// </summary>
        protected readonly List<List<int>> _viewReels;
        private readonly ISoundPlayerWrapper _fsSound;

        public FreeSpinNoWinLineAction(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, ReelsEngine.ReelsSceneObjects.IReelsLinesObject lineRenderer, ISpinConfig config,
            ISoundPlayerWrapper winSound, ISoundPlayerWrapper fsSound)
            : base(engine, winLines, lineModel, lineRenderer, config, winSound)
        {
            _viewReels = viewReels;
            _fsSound = fsSound;
        }

        protected override AbstractIntervalAction Build()
        {
            // An empty WinLines array skips the sound pair entirely, so the free-spin sound is
            // left alone.
            if (WinLines.Length == 0)
                return base.Build();

            // Runs in order: LowSoundAction on _fsSound, then the inherited animation, then
            // PlaySoundAction on the same sound.
            var playWithSound = new SeriesAction(
                new LowSoundAction(_fsSound),
                base.Build(),
                new PlaySoundAction(_fsSound));

            return playWithSound;
        }

        protected override IEnumerable<ColoringLine> GetColoringLines()
        {
            return NoWinLinesUtils.GetColoringLines(WinLines, _viewReels, Engine, LineModel);
        }
    }
}
