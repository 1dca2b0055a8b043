/*
 * Free-spin animation that adds a wild-symbol variant on top of FreeSpinNoWinLineAction. If any
 * win line holds one of the wild icons, an animation from WildAnimationBuilder replaces the line
 * animation, placed between LowSoundAction and PlaySoundAction on the free-spin sound. In every
 * other case the parent build decides, and the parent still wraps any non-empty WinLines in that
 * sound pair.
 */
using System.Collections.Generic;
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
    internal class FreeSpinNoWinLineWildsAction : FreeSpinNoWinLineAction
    {
        /// <summary>
        /// The parent's _fsSound is private, so it is stored again here; _viewReels is read from
        /// the parent's protected field.
        /// </summary>
        private readonly ISoundPlayerWrapper _fsSound;
        private readonly string _animation;
        private readonly List<int> _wilds;
        /// <summary>
        /// Optional and may be null; it is passed to WildAnimationBuilder unchanged.
        /// </summary>
        private readonly List<int> _playedNonWilds;

        public FreeSpinNoWinLineWildsAction(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, ReelsEngine.ReelsSceneObjects.IReelsLinesObject lineRenderer, ISpinConfig config,
            ISoundPlayerWrapper winSound, ISoundPlayerWrapper fsSound, string animation, List<int> wilds,
            List<int> playedNonWilds = null)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, winSound, fsSound)
        {
            _fsSound = fsSound;
            _animation = animation;
            _wilds = wilds;
            _playedNonWilds = playedNonWilds;
        }

        protected override AbstractIntervalAction Build()
        {
            // Short-circuit order means IsWildOnWinLines runs only when there is at least one win
            // line.
            if (WinLines.Length != 0 && NoWinLinesUtils.IsWildOnWinLines(WinLines, _viewReels, _wilds))
            {
                var animationBuilder = new WildAnimationBuilder(Engine, LineRenderer, Config, LineModel, WinSound,
                    WinLines, _viewReels, _wilds, _animation, _playedNonWilds, true);

                var winNoLinesWithSound = new SeriesAction(
                    new LowSoundAction(_fsSound),
                    animationBuilder.BuildWildAnimation(false),
                    new PlaySoundAction(_fsSound));

                return winNoLinesWithSound;
            }
            
            // Example: win lines without any wild reach the parent, which returns the
            // sound-wrapped line animation.
            return base.Build();
        }
    }
}
