/*
 * Builds the regular win-line animation plan after rewriting the visible reel grid. Any icon index
 * in the surprise set is shifted by the surprise-wilds offset, and the grid is then handed to the
 * base builder. The grid is changed in place, so the caller's lists keep the shifted values after
 * the call returns.
 */
using System.Collections.Generic;
using Evtero; 
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    class WildMonkeysActionPlanBuilder : BaseActionPlanBuilder
    {
        public WildMonkeysActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator,
            IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
            : base(engine,lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // Runs before the base call so the base call receives the already shifted grid.
            PrepareReelIcons(viewReels);
            return base.BuildRegularLineAnimation(winLines, viewReels, config, sounds);
        }

        private void PrepareReelIcons(List<List<int> > viewReels)
        {
            // Example with the constants shown: index 11 becomes 20 and 14 becomes 23, and indexes
            // outside 11 to 14 are left alone. Each cell is checked once, and 20 to 23 are not in
            // the set, so a shifted value is never shifted twice.
            for (var i = 0; i < viewReels.Count; i++)
                for (var j = 0; j < viewReels[i].Count; j++)
                    if (WildMonkeysConstants.SURPRISE_ICONS_INDEXES.Contains(viewReels[i][j]))
                        viewReels[i][j] += WildMonkeysConstants.SURPRISE_WILDS_OFFSET;
        }

    }
}
