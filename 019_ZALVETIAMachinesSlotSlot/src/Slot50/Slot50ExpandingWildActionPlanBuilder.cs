/*
 * Decides which reels take part in a win for a scatter-based plan builder: a reel qualifies when
 * any winning line has an icon position on it.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot50
{
    class Slot50ExpandingWildActionPlanBuilder : ScatterActionPlanBuilder
    {
        public Slot50ExpandingWildActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        /// <summary>
        /// Each icon index is reduced modulo reelCount to its reel, so with 5 reels index 7 maps to
        /// reel 2; viewReels and wildIndxes are not consulted.
        /// </summary>
        protected override bool ContainsReel(List<Line> winLines, List<List<int>> viewReels, int reel, List<int> wildIndxes)
        {
            return winLines.Any(line => line.IconsIndexes.Select(idx => idx % reelCount).Any(reelIndex => reelIndex == reel));
        }
    }
}
