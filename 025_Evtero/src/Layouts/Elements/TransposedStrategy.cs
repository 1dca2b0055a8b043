/*
 * Derives a vertical layout from a horizontal one. Each input is mirrored across the diagonal, the
 * wrapped horizontal strategy does the work, and its output is mirrored back. Both the overall
 * size and the element rectangles go through this swap, so the horizontal strategy works on
 * columns as if they were rows.
 */
using System.Collections.Generic;

namespace Evtero.Layouts.Elements
{
    /// <summary>
    /// A vertical strategy made from its horizontal twin: the inputs are turned a quarter (widths
    /// become heights, X becomes Y), laid out horizontally, and the results turned back.
    /// </summary>
    public abstract class TransposedStrategy : AbstractStrategy
    {
        /// <summary>
        /// The horizontal strategy that both calculations delegate to; each subclass passes in a
        /// fresh instance.
        /// </summary>
        private readonly AbstractStrategy _horizontal;

        protected TransposedStrategy(int intType, AbstractStrategy horizontal) : base(intType)
        {
            _horizontal = horizontal;
        }

        public override void CalculateOverallElementInfo(in Size maxSize, in Rectangle padding, in Size spacing, IReadOnlyList<ElementInfo> elementInfos, out ElementInfo result)
        {
            _horizontal.CalculateOverallElementInfo(new Size(maxSize.Height, maxSize.Width), Transpose(padding),
                new Size(spacing.Height, spacing.Width), Transpose(elementInfos), out ElementInfo transposed);
            // The transposed result's height is the real width, and the other way round.
            result.Width = transposed.Height;
            result.Height = transposed.Width;
        }

        public override void CalculateElements(in StrategyParameters parameters, in ElementInfo elementInfo, IReadOnlyList<ElementInfo> elementInfos, Element[] elements)
        {
            // The alignment modes swap with the axes, so the vertical alignment drives what the
            // horizontal strategy treats as its horizontal axis.
            var transposedParameters = new StrategyParameters
            {
                Origin = new Vector2D(parameters.Origin.Y, parameters.Origin.X),
                Padding = Transpose(parameters.Padding),
                Spacing = new Size(parameters.Spacing.Height, parameters.Spacing.Width),
                Size = new SizeF(parameters.Size.Height, parameters.Size.Width),
                HAlignMode = parameters.VAlignMode,
                VAlignMode = parameters.HAlignMode,
            };
            var transposedInfo = new ElementInfo { Width = elementInfo.Height, Height = elementInfo.Width };
            _horizontal.CalculateElements(in transposedParameters, in transposedInfo, Transpose(elementInfos), elements);
            // Only the first elementInfos.Count entries are swapped back, so entries past them are
            // left as they were.
            for (int i = 0; i < elementInfos.Count && i < elements.Length; i++)
            {
                elements[i].Position = new Vector2D(elements[i].Position.Y, elements[i].Position.X);
                elements[i].Size = new SizeF(elements[i].Size.Height, elements[i].Size.Width);
            }
        }

        /// <summary>
        /// Padding (left, top, right, bottom) = (2, 4, 6, 8) becomes (4, 2, 8, 6), so top and
        /// bottom become left and right.
        /// </summary>
        private static Rectangle Transpose(in Rectangle padding) => new Rectangle(padding.Y, padding.X, padding.Height, padding.Width);

        private static ElementInfo[] Transpose(IReadOnlyList<ElementInfo> elementInfos)
        {
            // Builds a new array, so the caller's list is not changed.
            var result = new ElementInfo[elementInfos.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i].Width = elementInfos[i].Height;
                result[i].Height = elementInfos[i].Width;
            }
            return result;
        }
    }
}
