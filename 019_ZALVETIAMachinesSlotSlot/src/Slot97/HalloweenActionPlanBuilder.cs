/*
 * Corrects the icons of an excluded-line animation item from the base builder so each icon points
 * at a drawable index on the stopped reels. When the engine returns a negative index for an icon's
 * row, the icon moves by that amount and is looked up again.
 */
using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenActionPlanBuilder : BaseActionPlanBuilder
    {
        public HalloweenActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator) : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
        }

        protected override AnimationLinesDataItem MakeExcludedLineDataItem(Line winLine, List<List<int>> viewReels, int wildIconIndex = -1)
        {
            var lineDataItem = base.MakeExcludedLineDataItem(winLine, viewReels, wildIconIndex);

            foreach (var icon in lineDataItem.IconsBatch)
            {
                var index = engine.GetStopedIconIndex(icon.Reel, icon.Line);
                if (index >= 0)
                {
                    icon.DrawableIndex = index;
                }
                else
                {
                    // A negative result is added to the row. For example, -2 for row 3 moves the
                    // icon to row 1, and row 1's index is then used.
                    icon.Line += index;
                    icon.DrawableIndex = engine.GetStopedIconIndex(icon.Reel, icon.Line);

                }
            }

            return lineDataItem;
        }
    }
}
