/*
 * Returns a weak reference's target, or throws InvalidOperationException when the target has been
 * collected, so callers never get a null target.
 */
using System;
using System.Reflection;

namespace Core.Utils
{
    internal static class TypeExtensions
    {
        internal static T GetUnsafe<T>(this WeakReference<T> weakReference)
            where T : class
        {
#pragma warning disable 8603
            if(!weakReference.TryGetTarget(out var target))
                throw new InvalidOperationException("GetUnsafe failed");
#pragma warning restore 8603
            
            return target;
        }
    }
}
