/*
 * A one-dimensional position and size pair, both stored as floats.
 */
namespace Evtero.Layouts.Segments 
{
    public struct Segment
    {
        public float Position;
        public float Size;
    }
}
