/*
 * Sizing contract for one axis: first combine the child segment infos, plus padding and spacing,
 * into one overall info. Then turn that overall info back into a position and size for each child
 * in the segments array.
 */
using Evtero.Utils;
using System.Collections.Generic;

namespace Evtero.Layouts.Segments
{
    public abstract class AbstractStrategy : AbstractItem
    {
        public abstract void CalculateOverallSegmentInfo(in Size padding, int spacing, IReadOnlyList<SegmentInfo> segmentInfos, out SegmentInfo result);

        public abstract void CalculateSegments(in StrategyParameters parameters, in SegmentInfo segmentInfo, IReadOnlyList<SegmentInfo> segmentInfos, Segment[] segments);

        protected AbstractStrategy(int intType) : base(intType)
        {
        }
    }
}
