/*
 * The one-axis counterpart of the element strategy parameters, with a single alignment mode.
 */
namespace Evtero.Layouts.Segments 
{
    public struct StrategyParameters
    {
        public float Origin;
        public Size Padding;
        public int Spacing;
        public float Size;

        public SegmentAlignMode AlignMode;
    }
}
