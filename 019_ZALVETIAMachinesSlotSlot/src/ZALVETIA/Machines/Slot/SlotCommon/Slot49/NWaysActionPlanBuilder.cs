using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions.NoWinLines;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot49
{
    /// <summary>
    /// The action plans of a ways slot: a win has no payline to draw, so its icons are framed (each in its icon's
    /// colour) instead. The regular spins show all the winning icons, then each way in turn; free and auto spins
    /// all of them at once; a scatter win frames the ways' icons with the wilds, then the scatter's icons in
    /// yellow, as a bonus win does the lines that begin on its icon. The mini games' lines (by index) are not framed as ways.
    /// </summary>
    public class NWaysActionPlanBuilder : BaseActionPlanBuilder
    {
        protected readonly List<int> _miniGameIndexes;

        public NWaysActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer,
            string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator,
            List<int> miniGameIndexes)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator,
                wildIcons, wildEnumerator)
        {
            _miniGameIndexes = miniGameIndexes ?? new List<int>();
        }

        public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, IReelSoundModel sounds)
        {
            return BuildWaysAnimation(winLines, viewReels, config, sounds, CreateAnimationSingleLinesData(winLines, viewReels),
                config.BlinkIterations);
        }

        public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, IReelSoundModel sounds)
        {
            if (!CheckWinLinesEnabled(winLines, viewReels))
            {
                return ActionPlans.Delay(config.NoWinDelay);
            }
            return BuildWaysAnimation(winLines, viewReels, config, sounds, CreateAnimationAllLinesData(winLines, viewReels, null),
                config.BlinkIterations);
        }

        public override AbstractIntervalAction BuildAutoSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, IReelSoundModel sounds)
        {
            if (!CheckWinLinesEnabled(winLines, viewReels))
            {
                return ActionPlans.Delay(config.NoWinDelay);
            }
            // Auto spins show the win once.
            return BuildWaysAnimation(winLines, viewReels, config, sounds, CreateAnimationAllLinesData(winLines, viewReels, null), 1);
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            var data = CreateAnimationAllLinesData(winLines.Where(line => line.LineIndex != 0), viewReels, null);
            var startWilds = new List<AbstractIntervalAction>();
            var stopWilds = new List<AbstractIntervalAction>();
            BuildWildAnimations(viewReels, winLines, data, startWilds, stopWilds, data[0]);
            var scatter = new AnimationLinesDataItem();
            foreach (var index in winLines.FirstOrDefault(line => line.LineIndex == 0)?.IconsIndexes ?? new List<int>())
            {
                scatter.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(index).Line));
                scatter.IconsBatch.Add(new IconIndex(index % reelCount, index / reelCount, GetDrawId(viewReels, index % reelCount, index / reelCount), true));
            }
            data.Add(scatter);
            return new SequenceInterval(MakeScatterSequenceActions(viewReels, config, sounds, startWilds, stopWilds, data));
        }

        /// <summary>A bonus win as the base plays it (then the lines that begin on icon 0 framed in yellow), its ways' icons
        /// framed in place of the paylines, which a ways slot's line model has none of.</summary>
        public override AbstractIntervalAction BuildBonusLineAnimation(List<Line> winLines, List<List<int>> viewReels,
            ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            var data = CreateAnimationAllLinesData(winLines.Where(line => line.LineIndex != 0), viewReels, null);
            var bonus = new AnimationLinesDataItem();
            foreach (var index in winLines.Where(line => line.IconsIndexes.Take(1).Any(first => viewReels[first % reelCount][first / reelCount] == 0))
                         .SelectMany(line => line.IconsIndexes))
            {
                bonus.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(index).Line));
                bonus.IconsBatch.Add(new IconIndex(index % reelCount, index / reelCount, viewReels[index % reelCount][index / reelCount]));
            }
            data.Add(bonus);
            return new SequenceInterval(MakeCustomSequenceActions(viewReels, new List<AbstractIntervalAction>(), new List<AbstractIntervalAction>(),
                data, config, sounds, config.BlinkIterations));
        }

        /// <summary>All the winning icons framed (one item), then an item for each way: its icons, animated and
        /// framed in the colour of its first icon that is no wild.</summary>
        protected virtual AnimationLinesData CreateAnimationSingleLinesData(List<Line> winLines, List<List<int>> viewReels)
        {
            var data = CreateAnimationAllLinesData(winLines, viewReels, null);
            foreach (var line in WayLines(winLines))
            {
                var icons = line.IconsIndexes.Select(index => GetDrawId(viewReels, index % reelCount, index / reelCount)).ToList();
                var color = GetBoundColor(icons.Cast<int?>().FirstOrDefault(icon => WildIcons.All(wild => wild.IconIndex != icon)) ?? icons.FirstOrDefault());
                var item = new AnimationLinesDataItem();
                for (var i = 0; i < icons.Count; i++)
                {
                    var index = line.IconsIndexes[i];
                    item.IconsBatch.Add(new IconIndex(index % reelCount, index / reelCount, icons[i], true));
                    item.LinesBatch.Add(new ColoringLine(color, lineModel.GetSymbolBoundLine(index).Line));
                }
                data.Add(item);
            }
            return data;
        }

        /// <summary>One item framing each winning icon once, in its icon's colour (the ways' icons, less those
        /// that are left out).</summary>
        protected virtual AnimationLinesData CreateAnimationAllLinesData(IEnumerable<Line> winLines, List<List<int>> viewReels,
            ICollection<int> excludedIndexes)
        {
            var item = new AnimationLinesDataItem();
            foreach (var index in WayLines(winLines).SelectMany(line => line.IconsIndexes).Distinct()
                         .Where(index => excludedIndexes == null || !excludedIndexes.Contains(index)))
            {
                var icon = GetDrawId(viewReels, index % reelCount, index / reelCount);
                item.LinesBatch.Add(new ColoringLine(GetBoundColor(icon), lineModel.GetSymbolBoundLine(index).Line));
            }
            return new AnimationLinesData { item };
        }

        /// <summary>The colour an icon is framed in.</summary>
        protected virtual Color GetBoundColor(int index)
        {
            return lineModel == null ? Color.White : NoWinLinesUtils.GetBoundColor(index, lineModel);
        }

        private IEnumerable<Line> WayLines(IEnumerable<Line> winLines)
        {
            return winLines.Where(line => !_miniGameIndexes.Contains(line.LineIndex));
        }

        private AbstractIntervalAction BuildWaysAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config,
            IReelSoundModel sounds, AnimationLinesData data, int blinkIterations)
        {
            var startWilds = new List<AbstractIntervalAction>();
            var stopWilds = new List<AbstractIntervalAction>();
            BuildWildAnimations(viewReels, winLines, data, startWilds, stopWilds, data[0]);
            return new SequenceInterval(MakeCustomSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, blinkIterations));
        }
    }
}
