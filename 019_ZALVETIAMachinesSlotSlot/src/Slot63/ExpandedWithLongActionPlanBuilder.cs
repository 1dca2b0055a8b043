/*
 * Supplies the outline drawn around highlighted symbols when the line model is a
 * LongIconsLineModel. A full-size wild gets an outline chosen by reel, icon and draw id, and other
 * symbols get the outline for their icon. Any other line model falls back to the base outlines.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Polyline;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot63
{
    internal class ExpandedWithLongActionPlanBuilder : BaseActionPlanBuilder
    {
        public ExpandedWithLongActionPlanBuilder(ReelEngine engine, ILineModel lineModel,
            IReelsLinesObject lineRenderer, string animationName,
            IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator,
            IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator,
                featureActivator, wildIcons, wildEnumerator)
        {
        }

        protected override Tuple<ColoringLine, PolylinePoints> GetBoundParams(bool isWildFulSize, int reelIndex,
            int icon, int drawId)
        {
            // Both tuple items, the colouring line and its polyline points, come from the same
            // model call pattern, so they describe the same outline.
            var activeLine = lineModel as LongIconsLineModel;
            if (activeLine == null) return base.GetBoundParams(isWildFulSize, reelIndex, icon, drawId);

            if (isWildFulSize)
            {
                return new Tuple<ColoringLine, PolylinePoints>
                (activeLine.GetReelBoundLine(reelIndex, icon, drawId), activeLine.GetReelBoundLineData(reelIndex, icon, drawId));
            }

            return new Tuple<ColoringLine, PolylinePoints>
                (activeLine.GetSymbolBoundLine(icon), activeLine.GetSymbolBoundLineData(icon));
        }
    }
}
