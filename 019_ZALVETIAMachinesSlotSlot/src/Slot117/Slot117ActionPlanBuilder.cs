/*
 * Builds this slot's win animations, changing how the scatter line and excluded lines are drawn.
 * BuildScatterLineAnimation splits the win lines into ordinary lines and the scatter line, adds
 * the wild animations, then frames each scatter symbol in yellow and plays the items as a
 * sequence. MakeExcludedLineDataItem frames a line's symbols and cuts each symbol's bounds out of
 * the line path. Both map icon ids through FixRandomWildIconsDrawableId before drawing.
 */
using System.Collections.Generic;

using Evtero;
using Evtero.Actions.Interval;
using Evtero.Graphics.Primitives;
using Evtero.Polyline;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using ZALVETIA.Machines.Slot.SlotCommon.Slot117;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    class Slot117ActionPlanBuilder : BaseActionPlanBuilder
    {
        public Slot117ActionPlanBuilder(
            ReelEngine engine,
            ILineModel lineModel,
            IReelsLinesObject lineRenderer,
            string animationName,
            IList<IReelAnimationActivator> anticipatorActivator,
            IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons,
            IWildEnumerator wildEnumerator)
            : base(
            engine,
            lineModel,
            lineRenderer,
            animationName,
            anticipatorActivator,
            wildActivator,
            featureActivator,
            wildIcons,
            wildEnumerator)
        {
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            var animData = new AnimationLinesData();

            var notScatterWinLinesDataItem = new AnimationLinesDataItem();
            foreach (var winLine in winLines)
            {
                if (winLine.LineIndex != 0)
                {
                    notScatterWinLinesDataItem.LinesBatch.Add(lineModel.GetLine(winLine.LineIndex - 1));
                }
            }

            animData.Add(notScatterWinLinesDataItem);

            List<int> scatterIndexes = null;
            // Only the first scatter line's icon positions are used; with none, the scatter item
            // stays empty but is still added.
            for (int i = 0; i < winLines.Count; i++)
            {
                if (winLines[i].LineIndex == 0)
                {
                    scatterIndexes = winLines[i].IconsIndexes;
                    break;
                }
            }

            var wildsLineDataItems = new List<AbstractIntervalAction>();
            var wildsActivatorDataItems = new List<AbstractIntervalAction>();
            // animData reaches BuildWildAnimations after the ordinary-lines item and before the
            // scatter item is added.
            this.BuildWildAnimations(viewReels, winLines, animData, wildsLineDataItems, wildsActivatorDataItems, notScatterWinLinesDataItem);

            var scatterBackLineDataItem = new AnimationLinesDataItem();

            if (scatterIndexes != null)
            {
                foreach (var idx in scatterIndexes)
                {
                    scatterBackLineDataItem.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(idx).Line));

                    // Icon indexes run row by row: with 5 reels, index 12 is reel 12 % 5 = 2, row
                    // 12 / 5 = 2.
                    var reelNum = idx % this.reelCount;
                    var pos = idx / this.reelCount;
                    var icon = this.FixRandomWildIconsDrawableId(viewReels[reelNum][pos]);
                    scatterBackLineDataItem.IconsBatch.Add(new IconIndex(reelNum, pos, icon, true));
                }
            }

            animData.Add(scatterBackLineDataItem);

            return new SequenceInterval(this.MakeScatterSequenceActions(viewReels, config, sounds, wildsLineDataItems, wildsActivatorDataItems, animData));
        }

        protected override AnimationLinesDataItem MakeExcludedLineDataItem(Line winLine, List<List<int>> viewReels, int wildIconIndex = -1)
        {
            var dataItem = new AnimationLinesDataItem();
            // Win line indexes are 1-based here, so the line model is read at LineIndex - 1.
            var lineIndex = winLine.LineIndex - 1;
            PolylinePoints linepoints = lineModel.GetLineData(lineIndex);

            var polyline = lineModel.GetLine(lineIndex).Line;

            // Symbol frames take the line's first vertex color, and the remaining path keeps the
            // line's width.
            var iconLineColor = polyline.Vertices[0].Color;

            var iconLineWidth = polyline.Width;

            foreach (var idx in winLine.IconsIndexes)
            {
                var reelNum = idx % this.reelCount;
                var pos = idx / this.reelCount;
                var icon = this.FixRandomWildIconsDrawableId(viewReels[reelNum][pos]);

                // For icons 18 to 26 the IconIndex gets false and GetBoundParams gets true; every
                // other icon gets the reverse.
                bool needAddColoringEmptyIcon = viewReels[reelNum][pos] >= 18 && viewReels[reelNum][pos] <= 26;

                dataItem.IconsBatch.Add(new IconIndex(
                    reelNum,
                    pos,
                    icon,
                    !needAddColoringEmptyIcon));

                var bound = GetBoundParams(needAddColoringEmptyIcon, reelNum, idx, icon);

                bound.Item1.Color = iconLineColor;

                // Each symbol's bounds are cut from the path in turn, so the white polyline added
                // after the loop is only what remains between symbols.
                linepoints = lineExcluder.Exclude(linepoints, bound.Item2);

                dataItem.LinesBatch.Add(new ColoringLine(bound.Item1));
            }

            dataItem.LinesBatch.Add(new ColoringLine(
                Color.White,
                new Polyline(linepoints.Points, iconLineWidth, false)));

            return dataItem;
        }

        /// <summary>
        /// Maps ids 18 to 26 down by 15 (20 becomes 5), any lady icon to 1, and leaves other ids
        /// unchanged; Slot117IconEnumerator applies the same mapping.
        /// </summary>
        private int FixRandomWildIconsDrawableId(int id)
        {
            int icon = id;

            if (id >= 18 && id <= 26)
            {
                icon = id - 15;
            }
            else if (Slot117Constants.WOF_LADY_INDEXES.Contains(id))
            {
                icon = 1;
            }

            return icon;
        }
    }
}
