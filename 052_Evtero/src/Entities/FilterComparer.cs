/*
 * Treats filters with equal masks as equal, for use as dictionary keys.
 */
using System.Collections.Generic;

namespace Evtero.Entities
{
    public class FilterComparer : IEqualityComparer<Filter>
    {
        public bool Equals(Filter x, Filter y)
        {
            return x.Mask == y.Mask;
        }

        public int GetHashCode(Filter obj)
        {
            // The cast keeps only the low 32 bits, so masks that differ only above bit 31 share a
            // hash.
            return (int) obj.Mask;
        }
    }
}
