/*
 * Auto-spin animation that adds a wild-symbol variant on top of AutoSpinNoWinLineAction. If any
 * win line holds a wild icon, a WildAnimationBuilder animation replaces the line animation, still
 * placed between LowSoundAction and PlaySoundAction on the free-spin sound. In every other case
 * the parent build decides, which still wraps the sound pair around any non-empty WinLines.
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
    internal class AutoSpinNoWinLineWildsAction : AutoSpinNoWinLineAction
    {
        /// <summary>
        /// The parent keeps these private, so they are stored again here for use in Build.
        /// </summary>
        private readonly List<List<int>> _viewReels;
        private readonly ISoundPlayerWrapper _fsSound;
        private readonly List<int> _wildIcons;
        private readonly string _animation;
        /// <summary>
        /// Optional and may be null; it is passed to WildAnimationBuilder unchanged.
        /// </summary>
        private readonly List<int> _playedNonWilds;


        public AutoSpinNoWinLineWildsAction(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, ReelsEngine.ReelsSceneObjects.IReelsLinesObject lineRenderer, ISpinConfig config,
            ISoundPlayerWrapper winSound, ISoundPlayerWrapper fsSound, List<int> wildIcons, string animation,
            List<int> playedNonWilds = null)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, winSound, fsSound)
        {
            _viewReels = viewReels;
            _fsSound = fsSound;
            _wildIcons = wildIcons;
            _animation = animation;
            _playedNonWilds = playedNonWilds;
        }

        protected override AbstractIntervalAction Build()
        {
            // The length test runs first, so IsWildOnWinLines is never called with an empty
            // WinLines array.
            if (WinLines.Length != 0 && NoWinLinesUtils.IsWildOnWinLines(WinLines, _viewReels, _wildIcons))
            {
                var animationBuilder = new WildAnimationBuilder(Engine, LineRenderer, Config, LineModel, WinSound,
                    WinLines, _viewReels, _wildIcons, _animation, _playedNonWilds, true);

                var winNoLinesWithSound = new SeriesAction(
                    new LowSoundAction(_fsSound),
                    animationBuilder.BuildWildAnimation(false),
                    new PlaySoundAction(_fsSound));

                return winNoLinesWithSound;
            }
            
            // Example: three win lines with no wild on them fall through to the parent, which
            // still returns the sound-wrapped line animation.
            return base.Build();
        }
    }
}
