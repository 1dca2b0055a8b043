/*
 * Treats two IconIndex values as equal when Line, Reel and DrawableIndex all match, with two nulls
 * counted as equal.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Core.BaseGame
{
    public class IconIndexComparer : IEqualityComparer<IconIndex>
    {
        public bool Equals(IconIndex x, IconIndex y)
        {
            if (x == null && y == null) { return true; }
            if (x == null || y == null) { return false; }

            return x.Line == y.Line && x.Reel == y.Reel && x.DrawableIndex == y.DrawableIndex;            
        }

        public int GetHashCode(IconIndex obj)
        {
            if (obj == null)
            {
                return 0;
            }

            // Multiplying by the prime 397 before each XOR spreads the fields apart, so swapped
            // values rarely collide.
            return ((obj.Line * 397) ^ obj.Reel) * 397 ^ obj.DrawableIndex; 
        }
    }
}
