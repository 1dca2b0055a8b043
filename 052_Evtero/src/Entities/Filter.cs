/*
 * An immutable set of component indices held as a bitmask and compared by mask value.
 */
namespace Evtero.Entities
{
    public struct Filter
    {
        public readonly ulong Mask;

        internal Filter(ulong mask)
        {
            Mask = mask;
        }

        public bool Equals(Filter obj)
        {
            return Mask == obj.Mask;
        }
    }
}
