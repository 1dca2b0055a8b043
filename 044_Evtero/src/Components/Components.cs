/*
 * An array plus a count kept separately from the array's length.
 */
namespace Evtero.Components
{
    public struct Components<T>
    {
        public T[] Collection;
        public int Count;
    }
}
