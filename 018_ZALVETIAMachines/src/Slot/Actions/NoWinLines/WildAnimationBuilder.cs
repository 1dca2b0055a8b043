/*
 * Builds one spin's wild win as a single sequence: optional win sound, the chosen icons' animation
 * start, a blink of frames around every winning position, the animation stop, then the sound stop.
 * An icon is chosen at each distinct winning position when it is a wild or its icon id is not yet
 * in the played list, and each chosen non-wild id is then added to that list. The caller owns the
 * list, so handing the same one to each spin's builder keeps a non-wild id from animating again.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;

namespace ZALVETIA.Machines.Slot.Actions.NoWinLines
{
    /// <summary>
    /// The win of a spin with wilds on its win lines: the wilds play their animation while the winning icons' frames
    /// blink; each other icon plays it too the first time it wins (the played ones are kept from spin to spin).
    /// </summary>
    internal class WildAnimationBuilder
    {
        private readonly ReelEngine _engine;
        private readonly IReelsLinesObject _lineRenderer;
        private readonly ISpinConfig _config;
        private readonly ILineModel _lineModel;
        private readonly ISoundPlayerWrapper _winSound;
        private readonly Line[] _winLines;
        private readonly List<List<int>> _viewReels;
        private readonly HashSet<int> _wildIndexes;
        private readonly string _animation;
        /// <summary>
        /// Icon ids, not board positions, of the non-wilds already animated; each build adds to it.
        /// </summary>
        private readonly List<int> _playedNonWilds;
        private readonly bool _withWinSound;

        public WildAnimationBuilder(ReelEngine engine, IReelsLinesObject lineRenderer, ISpinConfig config, ILineModel lineModel,
            ISoundPlayerWrapper winSound, IEnumerable<Line> winLines, List<List<int>> viewReels, IEnumerable<int> wildIndexes,
            string animation, List<int> playedNonWilds, bool withWinSound = false)
        {
            _engine = engine;
            _lineRenderer = lineRenderer;
            _config = config;
            _lineModel = lineModel;
            _winSound = winSound;
            _winLines = winLines.ToArray();
            _viewReels = viewReels;
            _wildIndexes = new HashSet<int>(wildIndexes);
            _animation = animation;
            // With null, a fresh list remembers only this builder's own builds.
            _playedNonWilds = playedNonWilds ?? new List<int>();
            _withWinSound = withWinSound;
        }

        public AbstractIntervalAction BuildWildAnimation(bool isRepeating)
        {
            var reelCount = _engine.ReelConfig.ReelCount;
            // Position p is reel p % reels, row p / reels, so with 5 reels position 7 is reel 2,
            // row 1. Distinct keeps a position shared by several lines from animating twice.
            var animated = _winLines.SelectMany(line => line.IconsIndexes).Distinct()
                .Select(p => new IconIndex(p % reelCount, p / reelCount, _viewReels[p % reelCount][p / reelCount]))
                .Where(icon => _wildIndexes.Contains(icon.DrawableIndex) || !_playedNonWilds.Contains(icon.DrawableIndex))
                .ToList();
            // Runs after the ToList above, so this spin's filter saw the list as it was before. A
            // non-wild id at several positions animates at all of them now and is stored once.
            _playedNonWilds.AddRange(animated.Select(icon => icon.DrawableIndex)
                .Where(id => !_wildIndexes.Contains(id) && !_playedNonWilds.Contains(id)).Distinct().ToList());

            var actions = new List<AbstractIntervalAction>();
            if (_withWinSound && _winSound != null)
                actions.Add(new PlaySoundAction(_winSound));
            if (!string.IsNullOrEmpty(_animation))
                actions.AddRange(animated.Select(icon => ActionPlans.Line.StartAnimationOnIcon(_engine, icon.Reel, icon.Line, _animation)));
            // Frames every winning position, wild or not; a non-repeating build blinks once.
            actions.Add(new AllLinesBlinkAction(_engine, NoWinLinesUtils.GetColoringLines(_winLines, _viewReels, _engine, _lineModel),
                _lineRenderer, _config, isRepeating ? _config.BlinkIterations : 1));
            if (!string.IsNullOrEmpty(_animation))
                actions.AddRange(animated.Select(icon => ActionPlans.Line.StopAnimationOnIcon(_engine, icon.Reel, icon.Line, _animation)));
            if (_withWinSound && _winSound != null)
                actions.Add(new StopSoundAction(_winSound));
            return new SequenceInterval(actions);
        }
    }
}
