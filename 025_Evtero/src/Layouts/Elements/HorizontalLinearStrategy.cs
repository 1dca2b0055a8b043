/*
 * Lays elements out in a single row by handing each axis to the linear segment strategy. The
 * element widths become segments along X, and the element heights are folded into one row segment
 * along Y. CalculateOverallElementInfo reports the row's combined size. CalculateElements gives
 * each element its own X position and width, plus the shared row position and height. A padding
 * Rectangle is read as left = X, right = Width, top = Y and bottom = Height.
 */
using System.Collections.Generic;
using Evtero.Layouts.Segments;

namespace Evtero.Layouts.Elements
{
    /// <summary>
    /// Places all elements in one row, left to right with the spacing between them; the row is
    /// as high as its highest element and each element takes that height.
    /// </summary>
    public class HorizontalLinearStrategy : AbstractStrategy
    {
        /// <summary>
        /// The 2 matches StrategyCollection.HorizontalLinearStrategy, the slot this strategy is
        /// indexed by.
        /// </summary>
        public HorizontalLinearStrategy() : base(2)
        {
        }

        /// <summary>
        /// Looked up in the default segment strategy collection on each access.
        /// </summary>
        private static Segments.AbstractStrategy Linear => Segments.StrategyCollection.DefaultStrategyCollection[Segments.StrategyCollection.LinearStrategy];

        public override void CalculateOverallElementInfo(in Size maxSize, in Rectangle padding, in Size spacing, IReadOnlyList<ElementInfo> elementInfos, out ElementInfo result)
        {
            var widths = new SegmentInfo[elementInfos.Count];
            SegmentInfo height = SegmentInfo.Empty;
            for (int i = 0; i < widths.Length; i++)
            {
                widths[i] = elementInfos[i].Width;
                SegmentInfo itemHeight = elementInfos[i].Height;
                // Folds every element's height into one with SegmentInfo.Max, starting from
                // SegmentInfo.Empty, so the row's height comes from all elements together.
                SegmentInfo.Max(ref height, ref itemHeight, out height);
            }
            Linear.CalculateOverallSegmentInfo(new Size(padding.X, padding.Width), spacing.Width, widths, out result.Width);
            // The row grows by the top and bottom padding; for example, a highest preferred height
            // of 30 with top 4 and bottom 6 gives 40.
            height.MinimumSize += padding.Y + padding.Height;
            height.PrefferedSize += padding.Y + padding.Height;
            // A zero free-space share is raised to 1.
            if (height.FreeSpacePart == 0)
                height.FreeSpacePart = 1;
            result.Height = height;
        }

        public override void CalculateElements(in StrategyParameters parameters, in ElementInfo elementInfo, IReadOnlyList<ElementInfo> elementInfos, Element[] elements)
        {
            var widths = new SegmentInfo[elementInfos.Count];
            SegmentInfo height = SegmentInfo.Empty;
            for (int i = 0; i < widths.Length; i++)
            {
                widths[i] = elementInfos[i].Width;
                SegmentInfo itemHeight = elementInfos[i].Height;
                SegmentInfo.Max(ref height, ref itemHeight, out height);
            }

            var wParameters = new Segments.StrategyParameters
            {
                Origin = parameters.Origin.X,
                Size = parameters.Size.Width,
                Padding = new Size(parameters.Padding.X, parameters.Padding.Width),
                Spacing = parameters.Spacing.Width,
                AlignMode = parameters.HAlignMode,
            };
            var hParameters = new Segments.StrategyParameters
            {
                Origin = parameters.Origin.Y,
                Size = parameters.Size.Height,
                Padding = new Size(parameters.Padding.Y, parameters.Padding.Height),
                Spacing = parameters.Spacing.Height,
                AlignMode = parameters.VAlignMode,
            };

            // The widths are laid out along X with the left and right padding and the horizontal
            // alignment.
            var widthSegments = new Segment[widths.Length];
            Linear.CalculateOverallSegmentInfo(in wParameters.Padding, wParameters.Spacing, widths, out SegmentInfo widthInfo);
            Linear.CalculateSegments(in wParameters, widthInfo, widths, widthSegments);

            // The folded height is laid out as a one-segment row with the top and bottom padding,
            // so every element shares rowSegments[0].
            var rows = new[] { height };
            var rowSegments = new Segment[1];
            Linear.CalculateOverallSegmentInfo(in hParameters.Padding, hParameters.Spacing, rows, out SegmentInfo rowInfo);
            Linear.CalculateSegments(in hParameters, rowInfo, rows, rowSegments);

            // Stops at the shorter array, so extra entries of a longer elements array keep their
            // old values.
            for (int i = 0; i < widthSegments.Length && i < elements.Length; i++)
            {
                elements[i].Position = new Vector2D(widthSegments[i].Position, rowSegments[0].Position);
                elements[i].Size = new SizeF(widthSegments[i].Size, rowSegments[0].Size);
            }
        }
    }
}
