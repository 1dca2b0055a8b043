/*
 * Builds the win-line presentation for several reel engines at once. Lines made only of bonus or
 * scatter symbols are left out. The first pass plays the win sound, blinks all remaining lines on
 * every engine in parallel, clears them, and stops the sound. It then shows each line in turn with
 * the engine's wild indexes. After that pass, a second series repeats: blink all, clear, then each
 * line without wild indexes. Every per-engine list is indexed by the same engine index as
 * _engines, so all of them must have the same length and order.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext.Actions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Sounds;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Actions
{
    internal class Slot122RegularSpinLineAction : BaseAction
    {
        protected readonly IReadOnlyList<ReelEngine> _engines;
        /// <summary>
        /// Per engine, per reel, per row: the draw id shown at that cell.
        /// </summary>
        private readonly IReadOnlyList<List<List<int>>> _viewReels;
        protected readonly IReadOnlyList<List<Line>> _winLines;
        private readonly IReadOnlyList<ILineModel> _lineModels;
        protected readonly IReadOnlyList<IReelsLinesObject> _lineRenderers;
        private readonly IReadOnlyList<ISpinConfig> _configs;
        private readonly string _animation;
        /// <summary>
        /// Per-engine lists of draw ids for wilds, bonuses and scatters. Bonus and scatter ids
        /// decide which lines are skipped; wild ids are given only to the first pass of single-line
        /// actions.
        /// </summary>
        private readonly IList<List<int>> _wildIndexes;
        private readonly IList<List<int>> _bonusIndexes;
        private readonly IList<List<int>> _scatterIndexes;
        protected readonly ISoundPlayerWrapper _winSound;

        public PolylineExcluder LineExcluder { get; private set; }
        /// <summary>
        /// GetAnimationItem returns the entry for a line when one is present here and builds a
        /// fresh item otherwise.
        /// </summary>
        public Dictionary<Line, AnimationLinesDataItem> AnimationItems { get; private set; }

        public Slot122RegularSpinLineAction(
            IReadOnlyList<ReelEngine> engines,
            IReadOnlyList<List<List<int>>> viewReels,
            IReadOnlyList<List<Line>> winLines,
            IReadOnlyList<ILineModel> lineModels,
            IReadOnlyList<IReelsLinesObject> lineRenderers,
            IReadOnlyList<ISpinConfig> configs,
            string animation,
            IList<List<int>> wildIndexes,
            IList<List<int>> bonusIndexes,
            IList<List<int>> scatterIndexes,
            ISoundPlayerWrapper winSound)
        {
            _engines = engines;
            _viewReels = viewReels;
            _winLines = winLines;
            _lineModels = lineModels;
            _lineRenderers = lineRenderers;
            _configs = configs;
            _animation = animation;
            _wildIndexes = wildIndexes;
            _bonusIndexes = bonusIndexes;
            _scatterIndexes = scatterIndexes;
            _winSound = winSound;

            LineExcluder = new PolylineExcluder();
            AnimationItems = new Dictionary<Line, AnimationLinesDataItem>();
        }

        protected override AbstractIntervalAction Build()
        {
            // Returns nothing to play when no engine has a line other than bonus or scatter
            // ones.
            if (CheckWinLinesCondition())
            {
                return new EmptyIntervalAction();
            }

            // The same blink action and clear action instances are placed in both series below.
            var animLinesAction = AllLineBlinkAction();
            var clearLineActions = new List<AbstractIntervalAction>();

            for (var i = 0; i < _engines.Count; i++)
            {
                clearLineActions.Add(new ClearLinesAction(_lineRenderers[i]));
            }

            var parallelClearLinesAction = new ParallelInterval(clearLineActions);
            var alLineSoundActions = new List<AbstractIntervalAction>
            {
                new PlaySoundAction(_winSound),
                animLinesAction,
                parallelClearLinesAction,
                new StopSoundAction(_winSound)
            };

            var allLineActions = new List<AbstractIntervalAction>
            {
                animLinesAction,
                parallelClearLinesAction
            };

            for (var engineIndex = 0; engineIndex < _engines.Count; engineIndex++)
            {
                // Each engine's qualifying lines are appended after those of lower-numbered
                // engines, so single lines play engine by engine.
                foreach (var line in _winLines[engineIndex].Where(line => !IsBonusOrScatterWinLine(line, engineIndex)))
                {
                    alLineSoundActions.Add(GetSingleLineWithSoundAction(line, engineIndex));
                    allLineActions.Add(GetSingleLineWithoutSoundAction(line, engineIndex));
                }
            }

            // The sound series runs once, and the series without sound repeats after it.
            return new SeriesAction(
                new SkippableSeriesAction(alLineSoundActions),
                new RepeatInterval(new SkippableSeriesAction(allLineActions)));
        }

        /// <summary>
        /// Returns true only when every engine counts as empty. One engine with a normal line is
        /// enough to make it false.
        /// </summary>
        protected virtual bool CheckWinLinesCondition()
        {
            var isEmpty = new bool[_engines.Count];
            for (var engineIndex = 0; engineIndex < _engines.Count; engineIndex++)
            {
                // An engine counts as empty with no lines, or when every line is all bonus or
                // scatter.
                if (_winLines[engineIndex].Count == 0 ||
                    _winLines[engineIndex].All(line => IsBonusOrScatterWinLine(line, engineIndex)))
                {
                    isEmpty[engineIndex] = true;
                }
            }

            return isEmpty.All(item => item);
        }

        /// <summary>
        /// The isRepeating parameter is not read here; the result is always one AllLinesBlinkAction
        /// per engine, run in parallel.
        /// </summary>
        protected AbstractIntervalAction AllLineBlinkAction(bool isRepeating = true)
        {
            var allLinesAction = new List<AbstractIntervalAction>();
            for (var i = 0; i < _engines.Count; i++)
            {
                allLinesAction.Add(new AllLinesBlinkAction(
                    _engines[i], GetColoringLines(i), _lineRenderers[i], _configs[i]));
            }

            return new ParallelInterval(allLinesAction);
        }

        private IEnumerable<ColoringLine> GetColoringLines(int engineIndex)
        {
            return _winLines[engineIndex]
                .Where(line => !IsBonusOrScatterWinLine(line, engineIndex))
                .Select(line => _lineModels[engineIndex].GetLine(line.LineIndex - 1)).ToList();
        }

        protected AbstractIntervalAction GetSingleLineWithoutSoundAction(Line line, int engineIndex)
        {
            return new SingleLineSoundBlinkAction(
                _engines[engineIndex],
                _winLines[engineIndex],
                GetAnimationItem(line, engineIndex),
                null,
                null,
                _lineModels[engineIndex],
                _lineRenderers[engineIndex],
                _configs[engineIndex],
                _animation);
        }

        /// <summary>
        /// This differs from the method above only in passing the engine's wild indexes instead of
        /// null.
        /// </summary>
        protected AbstractIntervalAction GetSingleLineWithSoundAction(Line line, int engineIndex)
        {
            return new SingleLineSoundBlinkAction(
                _engines[engineIndex],
                _winLines[engineIndex],
                GetAnimationItem(line, engineIndex),
                _wildIndexes[engineIndex],
                null,
                _lineModels[engineIndex], 
                _lineRenderers[engineIndex], 
                _configs[engineIndex],
                _animation);
        }

        private AnimationLinesDataItem GetAnimationItem(Line line, int engineIndex)
        {
            AnimationLinesDataItem item;
            if (AnimationItems.TryGetValue(line, out item))
            {
                return item;
            }

            return CreateAnimationItem(line, engineIndex);
        }

        /// <summary>
        /// Icon indexes are row-major over the reel count. With 5 reels, index 7 gives reel 7 % 5 =
        /// 2 and row 7 / 5 = 1. Each icon is added with its draw id, and its symbol bound line in
        /// the model is recoloured to the line's first-vertex colour. That bound line is added to
        /// the batch, and its data is passed with the running line data through
        /// LineExcluder.Exclude. The last batch entry is a white polyline built from whatever data
        /// remains after all icons, at the line's width.
        /// </summary>
        private AnimationLinesDataItem CreateAnimationItem(Line winLine, int engineIndex, int wildIconIndex = -1)
        {
            var animationItem = new AnimationLinesDataItem();
            var lineIndex = winLine.LineIndex - 1;
            var dataLine = _lineModels[engineIndex].GetLineData(lineIndex);
            var color = _lineModels[engineIndex].GetLine(lineIndex).Line.Vertices[0].Color;
            var width = _lineModels[engineIndex].GetLine(lineIndex).Line.Width;
            var reelCount = _engines[engineIndex].ReelConfig.ReelCount;

            foreach (var windex in winLine.IconsIndexes)
            {
                var xIndex = windex % reelCount;
                var yIndex = windex / reelCount;
                var drawId = GetDrawId(xIndex, yIndex, engineIndex);
                animationItem.IconsBatch.Add(new IconIndex(xIndex, yIndex, drawId, true));
                _lineModels[engineIndex].GetSymbolBoundLine(windex).Color = color;
                dataLine = LineExcluder.Exclude(dataLine, _lineModels[engineIndex].GetSymbolBoundLineData(windex));
                animationItem.LinesBatch.Add(new ColoringLine(
                    color, _lineModels[engineIndex].GetSymbolBoundLine(windex).Line));
            }

            animationItem.LinesBatch.Add(
                new ColoringLine(Evtero.Color.White, new Evtero.Graphics.Primitives.Polyline(dataLine.Points, width, false)));
            return animationItem;
        }

        /// <summary>
        /// The reelIndex and lineIndex arguments are a reel and a row in the view grid.
        /// </summary>
        private int GetDrawId(int reelIndex, int lineIndex, int engineIndex)
        {
            return _viewReels[engineIndex][reelIndex][lineIndex];
        }

        /// <summary>
        /// Returns false at the first icon whose draw id is neither a scatter nor a bonus for this
        /// engine. A line with no icons therefore returns true and is treated as bonus or scatter.
        /// </summary>
        protected bool IsBonusOrScatterWinLine(Line line, int engineIndex)
        {
            var reelCount = _engines[engineIndex].ReelConfig.ReelCount;
            for (var i = 0; i < line.IconsIndexes.Count; i++)
            {
                var reelIndex = line.IconsIndexes[i] % reelCount;
                var lineIndex = line.IconsIndexes[i] / reelCount;
                var drawId = _viewReels[engineIndex][reelIndex][lineIndex];

                if (!_scatterIndexes[engineIndex].Contains(drawId) && !_bonusIndexes[engineIndex].Contains(drawId))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
