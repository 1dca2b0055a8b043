/*
 * Places children one after another along the axis with a fixed gap between neighbours. The
 * overall requirement is the SegmentInfo.Sum of the children plus both paddings and the gaps.
 * Placement removes those again and compares the content size with the summed minimum and
 * preferred sizes. Each child then gets its minimum, an interpolated size, or its preferred size
 * plus a share of the extra.
 */
using System.Collections.Generic;

namespace Evtero.Layouts.Segments
{
    public class LinearStrategy : AbstractStrategy
    {
        public LinearStrategy() : base(2)
        {
        }

        private int CalcAdditionalSpacing(Size padding, int spacing, int elementCount)
        {
            // Adds padding on both ends plus one gap between each pair of children, with no gaps
            // for zero or one child. Example: padding 2 and 3, spacing 4 and three children give
            // 13.
            return padding.Width + padding.Height + spacing * System.Math.Max(elementCount - 1, 0);
        }

        public override void CalculateOverallSegmentInfo(in Size padding, int spacing, IReadOnlyList<SegmentInfo> segmentInfos, out SegmentInfo result)
        {
            int additionalSpacing = CalcAdditionalSpacing(padding, spacing, segmentInfos.Count);

            SegmentInfo.Sum(segmentInfos, out result);
            result.MinimumSize += additionalSpacing;
            result.PrefferedSize += additionalSpacing;
        }

        public override void CalculateSegments(in StrategyParameters parameters, in SegmentInfo segmentInfo, IReadOnlyList<SegmentInfo> segmentInfos, Segment[] segments)
        {
            int additionalSpacing = CalcAdditionalSpacing(parameters.Padding, parameters.Spacing, segmentInfos.Count);
            float calculatedMinimumSize = segmentInfo.MinimumSize - additionalSpacing;
            float calculatedPrefferedSize = segmentInfo.PrefferedSize - additionalSpacing;
            float origin = parameters.Origin + parameters.Padding.Width;
            float size = parameters.Size - additionalSpacing;

            // At or below the minimum, each child takes its own minimum and the whole run is
            // aligned; an overflowing run gets a negative offset under Middle or End.
            if (size <= calculatedMinimumSize)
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
                    var info = segmentInfos[i];
                    segments[i].Position = origin;
                    segments[i].Size = info.MinimumSize;
                    origin += info.MinimumSize + parameters.Spacing;
                }
                return;
            }

            if (size < calculatedPrefferedSize)
            {
                // This is reached only when size exceeds the minimum and is below preferred, so
                // the divisor is positive. Every child moves the same fraction from its minimum
                // toward its preferred size, and the run starts at the origin.
                var sizeProperty = (size - calculatedMinimumSize) / (calculatedPrefferedSize - calculatedMinimumSize);

                for (int i = 0; i < segmentInfos.Count; i++)
                {
                    var info = segmentInfos[i];
                    segments[i].Position = origin;
                    var calcSize = info.MinimumSize + (info.PrefferedSize - info.MinimumSize) * sizeProperty;
                    segments[i].Size = calcSize;
                    origin += calcSize + parameters.Spacing;
                }
                return;
            }
            float propertyMultiplier = 0;
            // With no free-space parts the run keeps preferred sizes and alignment places it.
            // Otherwise all extra space is shared by part, so the run fills the content and
            // alignment has no effect. Example: content 120, preferred 80 and 4 parts give 10 per
            // unit, so a child with preferred 30 and part 1 gets 40.
            if (segmentInfo.FreeSpacePart == 0)
                switch (parameters.AlignMode)
                {
                    case SegmentAlignMode.Middle:
                        origin += (size - calculatedPrefferedSize) * 0.5f;
                        break;
                    case SegmentAlignMode.End:
                        origin += (size - calculatedPrefferedSize);
                        break;
                }
            else propertyMultiplier = (size - calculatedPrefferedSize) * (1f / segmentInfo.FreeSpacePart);

            for (int i = 0; i < segmentInfos.Count; i++)
            {
                var info = segmentInfos[i];
                segments[i].Position = origin;
                var calcSize = info.PrefferedSize + info.FreeSpacePart * propertyMultiplier;
                segments[i].Size = calcSize;
                origin += calcSize + parameters.Spacing;
            }
        }
    }
    public static class SegmentAlignment
    {
        /// <summary>
        /// Returns the offset of a span of length bounds inside size: half the difference for
        /// Middle, the whole difference for End and zero otherwise. It is negative when bounds
        /// exceeds size. Example: size 100, bounds 60 and Middle give 20.
        /// </summary>
        public static float CalculateOffset(SegmentAlignMode alignment, float size, float bounds)
        {
            float offset = 0;
            switch (alignment)
            {
                case SegmentAlignMode.Middle:
                    offset = (size - bounds) * 0.5f;
                    break;
                case SegmentAlignMode.End:
                    offset = (size - bounds);
                    break;
            }
            return offset;
        }
    }
}
