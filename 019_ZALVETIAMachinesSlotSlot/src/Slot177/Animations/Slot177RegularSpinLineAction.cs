/*
 * Animates line wins, drawing the line with index 0 its own way. Instead of the base item, each
 * icon on that line is marked from the view reels and framed with a bound line. All these bound
 * lines share one color, taken from the first non-wild icon, or from the first icon when all are
 * wild. Both blink actions play the animation named "anim" for that line and the configured
 * animation for all other lines.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.NoWinLines;
using Evtero;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot177.Animations
{
    internal class Slot177RegularSpinLineAction : RegularSpinLineAction
    {
        public Slot177RegularSpinLineAction(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines, ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation, List<int> wildIndexes, List<int> bonusIndexes, List<int> scatterIndexes, ISoundPlayerWrapper sound) : base(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, wildIndexes, bonusIndexes, scatterIndexes, sound)
        {
        }

        protected override AnimationLinesDataItem CreateAnimationItem(Line winLine, int wildIconIndex = -1)
        {
            // Only LineIndex 0 takes this path; every other line, together with the wild index
            // argument, goes to the base.
            if (winLine.LineIndex == 0)
            {
                var animationLinesDataItem = new AnimationLinesDataItem();

                // The lookup is built from every win line, not just this one, and any position on
                // this line is among them.
                var iconInfoDict = CreateIconInfo(WinLines, ViewReels);

                var icons = winLine.IconsIndexes.Select(p => iconInfoDict[p].IconId).ToList();

                var color = NoWinLinesUtils.GetBoundColor(icons[0], LineModel);

                if (icons.Any(p => !_wildIndexes.Contains(p))) // if has non-wild icons
                {
                    color = NoWinLinesUtils.GetBoundColor(icons.First(p => !_wildIndexes.Contains(p)), LineModel);
                }

                foreach (var iconIndex in winLine.IconsIndexes)
                {
                    animationLinesDataItem.IconsBatch.Add(new IconIndex(iconInfoDict[iconIndex].ReelId,
                        iconInfoDict[iconIndex].RowId,
                        iconInfoDict[iconIndex].IconId, true));

                    // Each position gets its own bound line, all in the same color, so the line
                    // reads as one framed group.
                    animationLinesDataItem.LinesBatch.Add(new ColoringLine(
                        color,
                        LineModel.GetSymbolBoundLine(iconIndex).Line));
                }

                return animationLinesDataItem;
            }
            return base.CreateAnimationItem(winLine, wildIconIndex);
        }

        private Dictionary<int, IconInfo> CreateIconInfo(IList<Line> winLines, IList<List<int>> viewReels)
        {
            var indexes = winLines
                .SelectMany(p => p.IconsIndexes)
                .Distinct()
                .ToList();

            var reelCount = Engine.ReelConfig.ReelCount;

            // Positions are counted row by row: with 5 reels, position 7 gives reel 7 % 5 = 2 and
            // row 7 / 5 = 1, and the icon is read from viewReels[2][1]. Distinct above keeps
            // ToDictionary from meeting a duplicate key.
            var iconInfoes = indexes
                .Select(p =>
                    new IconInfo
                    {
                        OrdinalNumber = p,
                        ReelId = p % reelCount,
                        RowId = p / reelCount,
                        IconId = viewReels[p % reelCount][p / reelCount]
                    })
                .ToDictionary(p => p.OrdinalNumber, p => p);

            return iconInfoes;
        }

        protected override AbstractIntervalAction GetSingleLineWithoutSoundAction(Line line)
        {
            var animation = line.LineIndex == 0 ? "anim" : Animation;

            return new SingleLineBlinkAction(Engine,
                WinLines,
                LineModel,
                LineRenderer,
                Config,
                animation,
                GetAnimationItem(line),
                null);
        }

        protected override AbstractIntervalAction GetSingleLineWithSoundAction(Line line)
        {
            var animation = line.LineIndex == 0 ? "anim" : Animation;

            return new SingleLineSoundBlinkAction(Engine,
                WinLines,
                GetAnimationItem(line),
                _wildIndexes,
                null,
                LineModel,
                LineRenderer,
                Config,
                animation,
                null);
        }
    }
}
