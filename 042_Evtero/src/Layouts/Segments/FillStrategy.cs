/*
 * Gives every child the same span along the axis. The overall requirement is the SegmentInfo.Max
 * of the children plus both paddings. Placement takes the available size minus padding, clamps it
 * to the requirement and assigns it to all segments at one aligned origin.
 */
using System.Collections.Generic;

namespace Evtero.Layouts.Segments
{
    public class FillStrategy : AbstractStrategy
    {
        public FillStrategy() : base(1)
        {

        }

        public override void CalculateOverallSegmentInfo(in Size padding, int spacing, IReadOnlyList<SegmentInfo> segmentInfos, out SegmentInfo result)
        {
            int additionalSpacing = padding.Width + padding.Height;

            SegmentInfo.Max(segmentInfos, out result);
            result.MinimumSize += additionalSpacing;
            result.PrefferedSize += additionalSpacing;
        }

        public override void CalculateSegments(in StrategyParameters parameters, in SegmentInfo segmentInfo, IReadOnlyList<SegmentInfo> segmentInfos, Segment[] segments)
        {
            int additionalSpacing = parameters.Padding.Width + parameters.Padding.Height;
            // The overall info already includes padding, so padding is removed again to compare
            // content sizes.
            float calculatedMinimumSize = segmentInfo.MinimumSize - additionalSpacing;
            float calculatedPrefferedSize = segmentInfo.PrefferedSize - additionalSpacing;
            float origin = parameters.Origin + parameters.Padding.Width;
            float size = parameters.Size - additionalSpacing;
            float localSize = size;
            if (size < calculatedMinimumSize) localSize = calculatedMinimumSize;
            // Space beyond the preferred size is kept only when a free-space part is set;
            // otherwise the span stops at preferred and alignment positions it. Example: size 100,
            // padding 5 and 5, overall preferred 60 and no free space give content 90 and span 50,
            // and Middle adds 20 to the origin.
            if (size > calculatedPrefferedSize && segmentInfo.FreeSpacePart == 0) localSize = calculatedPrefferedSize;

            switch (parameters.AlignMode)
            {
                case SegmentAlignMode.Middle:
                    origin += (size - localSize) * 0.5f;
                    break;
                case SegmentAlignMode.End:
                    origin += (size - localSize);
                    break;
            }

            for (int i = 0; i < segmentInfos.Count; i++)
            {
                segments[i].Position = origin;
                segments[i].Size = localSize;
            }
        }
    }
}
