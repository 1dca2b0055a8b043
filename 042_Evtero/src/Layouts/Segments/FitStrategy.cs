/*
 * Overlays all children on one span along the axis. The overall requirement is the SegmentInfo.Max
 * of the children plus padding. Placement picks one of three cases from the content size: below
 * the minimum, between minimum and preferred, or at or above preferred. In the last two cases each
 * child moves by the same fraction between its own minimum and preferred size, or grows past
 * preferred by its free-space share.
 */
using System.Collections.Generic;

namespace Evtero.Layouts.Segments
{
    public class FitStrategy : AbstractStrategy
    {
        public FitStrategy() : base(0)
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
            float calculatedMinimumSize = segmentInfo.MinimumSize - additionalSpacing;
            float calculatedPrefferedSize = segmentInfo.PrefferedSize - additionalSpacing;
            float origin = parameters.Origin + parameters.Padding.Width;
            float size = parameters.Size - additionalSpacing;

            // When there is not enough room, every segment gets the overall minimum and the block
            // is aligned. Middle and End then give a negative offset, so the overflow extends past
            // one or both sides.
            if (size < calculatedMinimumSize)
            {
                switch (parameters.AlignMode)
                {
                    case SegmentAlignMode.Middle:
                        origin += (size - calculatedMinimumSize) * 0.5f;
                        break;
                    case SegmentAlignMode.End:
                        origin += (size - calculatedMinimumSize);
                        break;
                }

                for (int i = 0; i < segmentInfos.Count; i++)
                {
                    segments[i].Position = origin;
                    segments[i].Size = calculatedMinimumSize;
                }
                return;
            }

            if (size < calculatedPrefferedSize)
            {
                // The divisor is positive here, because size is at least the minimum and below the
                // preferred size, so preferred exceeds minimum. Example: minimum 20, preferred 60
                // and size 30 give 0.25, so a child with 10 and 50 gets 20.
                var sizeProperty = (size - calculatedMinimumSize) / (calculatedPrefferedSize - calculatedMinimumSize);

                for (int i = 0; i < segmentInfos.Count; i++)
                {
                    var info = segmentInfos[i];
                    var calcSize = info.MinimumSize + (info.PrefferedSize - info.MinimumSize) * sizeProperty;
                    segments[i].Size = calcSize;

                    // Each segment is aligned on its own inside the content span, because sizes
                    // differ per child.
                    switch (parameters.AlignMode)
                    {
                        case SegmentAlignMode.Start:
                            segments[i].Position = origin;
                            break;
                        case SegmentAlignMode.Middle:
                            segments[i].Position = origin + (size - calcSize) * 0.5f;
                            break;
                        case SegmentAlignMode.End:
                            segments[i].Position = origin + size - calcSize;
                            break;
                    }
                }
                return;
            }
            // Space beyond preferred is split per unit of the overall free-space part; with zero
            // parts every child stays at its preferred size. Example: content 90, preferred 50 and
            // 2 parts give 20 per unit, so a child with part 1 and preferred 40 gets 60.
            var propertyMultiplier = segmentInfo.FreeSpacePart == 0 ? 0 : (size - calculatedPrefferedSize) * (1f / segmentInfo.FreeSpacePart);

            for (int i = 0; i < segmentInfos.Count; i++)
            {
                var info = segmentInfos[i];
                var calcSize = info.PrefferedSize + info.FreeSpacePart * propertyMultiplier;
                segments[i].Size = calcSize;

                switch (parameters.AlignMode)
                {
                    case SegmentAlignMode.Start:
                        segments[i].Position = origin;
                        break;
                    case SegmentAlignMode.Middle:
                        segments[i].Position = origin + (size - calcSize) * 0.5f;
                        break;
                    case SegmentAlignMode.End:
                        segments[i].Position = origin + size - calcSize;
                        break;
                }
            }
        }
    }
}
