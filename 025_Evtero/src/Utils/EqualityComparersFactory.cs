using System;
using System.Collections.Generic;

namespace Evtero.Utils
{
    /// <summary>
    /// Gives strings the engine's ordinal StringEqualityComparer and every other type the default
    /// comparer of .NET.
    /// </summary>
    public class EqualityComparersFactory : IEqualityComparersFactory
    {
        public static readonly IEqualityComparersFactory DefaultFactory = new EqualityComparersFactory();

        public IEqualityComparer<T> GetComparer<T>()
        {
            if (typeof(T) == typeof(string))
                return (IEqualityComparer<T>)(object)new StringEqualityComparer();
            return EqualityComparer<T>.Default;
        }
    }
}
