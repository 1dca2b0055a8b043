/*
 * Builds the win presentation for triggered icons. Each win-line cell whose symbol is in the
 * triggered list gets an action that starts its animation on the stopped entity. All of these
 * actions run in parallel, followed by a wait as long as the longest animation among those icons,
 * and then a call that stops all animations.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using Evtero.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot79
{
    internal class RhinoWildAnimationBuilder
    {
        private readonly List<int> _triggeredIcons;
        private readonly ReelEngine _reelEngine;
        private readonly IIconModel _iconModel;
        readonly int _reelCount;

        public RhinoWildAnimationBuilder(List<int> triggeredIcons, ReelEngine engine)
        {
            _triggeredIcons = triggeredIcons;
            _reelEngine = engine;
            _iconModel = _reelEngine.IconModel;
            _reelCount = _reelEngine.ReelConfig.ReelCount;
        }

        public AbstractIntervalAction Build(List<Line> winLines, List<List<int>> viewReels)
        {
            // Starts at zero, so when no cell matches the wait is zero and the stop call follows
            // at once.
            float maxConstDuration = 0;
            var standartAnimationActions = new List<AbstractIntervalAction>();
            foreach (var line in winLines)
            {
                foreach (var index in line.IconsIndexes)
                {
                    // Indexes run across reels first: with 5 reels, index 7 gives reel 2 and tape
                    // 1.
                    var reel = index % _reelCount;
                    var tape = index / _reelCount;
                    // A cell shared by several win lines is added once for each line.
                    if (_triggeredIcons.Contains(viewReels[reel][tape]))
                    {
                        // The duration comes from the icon action keyed by the empty string, which
                        // is the same key StartAnimation is given below.
                        var constDuration =
                             _iconModel.Icon(viewReels[reel][tape]).GetActions()[""].DurationInMilliseconds;
                        if (constDuration > maxConstDuration)
                            maxConstDuration = constDuration;
                        // The entity is fetched before the lambda is created, so each action
                        // animates its own cell.
                        var iconEntity = _reelEngine.GetStopedEntity(reel, tape);
                        standartAnimationActions.Add(
                            new FuncIntervalAction(
                                () => _reelEngine.StartAnimation(iconEntity, string.Empty), true));
                    }
                }
            }
            return
                new SequenceInterval(new ParallelInterval(standartAnimationActions), new EmptyIntervalAction(maxConstDuration), new FuncIntervalAction(() => _reelEngine.StopAllAnimations(), true));
        }
    }
}
