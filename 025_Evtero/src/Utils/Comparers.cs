/*
 * Supplies four two-argument predicates over T: never, always, equal and not equal. The last two
 * share one comparer, which is fetched once for each closed type T when the static fields are
 * initialised. The readonly delegate fields wrap these methods once, so callers can pass the same
 * instance again and again without allocating a new delegate.
 */
using System;
using System.Collections.Generic;

namespace Evtero.Utils
{
    public static class Comparers<T>
    {
        private static readonly IEqualityComparer<T> Comparer = EqualityComparersFactory.DefaultFactory.GetComparer<T>();

        public static bool Never(T t1, T t2)
        {
            return false;
        }

        public static bool Always(T t1, T t2)
        {
            return true;
        }

        public static bool Equals(T t1, T t2)
        {
            return Comparer.Equals(t1, t2);
        }

        public static bool NotEqual(T t1, T t2)
        {
            return !Comparer.Equals(t1, t2);
        }

        public static readonly Func<T, T, bool> NeverDelegate = Never;
        public static readonly Func<T, T, bool> AlwaysDelegate = Always;
        public static readonly Func<T, T, bool> EqualsDelegate = Equals;
        public static readonly Func<T, T, bool> NotEqualDelegate = NotEqual;
    }
}
