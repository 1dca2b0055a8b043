/*
 * Widens which reels count as part of a win, and swaps high-numbered icons when the additional
 * wild animation starts. ContainsReel keeps the base result but also accepts any reel showing icon
 * 14. StartAdditionalWildAnimation substitutes every cell holding 16 or more.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot52
{
    class Slot52ActionPlanBuilder : BaseActionPlanBuilder
    {
        public Slot52ActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        protected override bool ContainsReel(List<Line> winLines, List<List<int>> viewReels, int reel, List<int> wildIndxes)
        {
            // The base result is computed first but returned only when no cell of the reel holds
            // 14; viewReels is indexed by reel here.
            var res = base.ContainsReel(winLines, viewReels, reel, wildIndxes);
            for (int i = 0; i < viewReels[reel].Count; i++)
            {
                if (viewReels[reel][i] == 14)
                {
                    return true;
                }
            }
            return res;
        }

        protected override void StartAdditionalWildAnimation(List<List<int>> viewReels)
        {
            for (int i = 0; i < viewReels.Count; i++)
            {
                for (int j = 0; j < viewReels[i].Count; j++)
                {
                    var icon = viewReels[i][j];
                    if (icon >= 16)
                    {
                        // Passes the cell's reel index i and row j, together with its own icon and
                        // the constant 25.
                        engine.SubstituteEntity(i, j, icon, 25, true);
                    }
                }
            }
        }
    }
}
