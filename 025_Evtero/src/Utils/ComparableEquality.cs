using System;

namespace Evtero.Utils
{
    /// <summary>
    /// Wraps a comparable value so that Equals means CompareTo returns zero, not reference
    /// identity.
    /// </summary>
    public class ComparableEquality<T> : IEquatable<ComparableEquality<T>> where T : IComparable
    {
        public T Value;

        public bool Equals(ComparableEquality<T> other)
        {
            return Value.CompareTo(other.Value) == 0;
        }
    }
}
