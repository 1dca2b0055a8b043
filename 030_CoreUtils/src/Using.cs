/*
 * Calls the factory only when condition is true; otherwise it returns Disposable.NullDisposable.
 */
using System;

namespace Core.Utils
{
    public class Using
    {
        public static IDisposable Conditional(bool condition, Func<IDisposable> disposableFactory)
        {
            if (condition)
                return disposableFactory();
            return Disposable.NullDisposable;
        }
    }
}
