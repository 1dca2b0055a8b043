/*
 * Alignment choice along one axis: start, middle or end.
 */
namespace Evtero.Layouts.Segments 
{
    public enum SegmentAlignMode
    {
        Start,
        Middle,
        End
    }
}
