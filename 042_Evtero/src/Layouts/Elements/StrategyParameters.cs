/*
 * Bundles origin, padding, spacing, float size, and separate horizontal and vertical alignment
 * modes for a two-axis layout.
 */
using Evtero.Layouts.Segments;

namespace Evtero.Layouts.Elements 
{
    public struct StrategyParameters
    {
        public Vector2D Origin;
        public Rectangle Padding;
        public Size Spacing;
        public SizeF Size;

        public SegmentAlignMode HAlignMode;
        public SegmentAlignMode VAlignMode;
    }
}
