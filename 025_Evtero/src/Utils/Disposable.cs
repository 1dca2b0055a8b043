/*
 * Adds shared-ownership counting to any IDisposable. A ConditionalWeakTable maps each object to a
 * counter: AddReference raises it, and Release lowers it, disposing the object and dropping its
 * entry once the count falls to zero or below. Reference and ReferenceGroup each hold one count
 * per object from construction until Dispose, and KeepReferences builds them. DisposableSource
 * turns an action into a disposable. Both extension methods ignore null, so a Reference made empty
 * can still be reassigned or disposed.
 */
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;

namespace Evtero.Utils
{
    internal class RefCount
    {
        public int ReferenceCount = 0;
    }

    public static class DisposableExtension
    {
        private static readonly ConditionalWeakTable<IDisposable, RefCount> RefCounts = new ConditionalWeakTable<IDisposable, RefCount>();

        public static void AddReference(this IDisposable disposable)
        {
            if (disposable != null)
            {
                var refCount = RefCounts.GetOrCreateValue(disposable);
                System.Threading.Interlocked.Increment(ref refCount.ReferenceCount);
            }
        }

        public static void Release(this IDisposable disposable)
        {
            if (disposable != null)
            {
                var refCount = RefCounts.GetOrCreateValue(disposable);
                // An object that never got AddReference starts at 0 here and drops to -1, so
                // releasing it disposes it at once. Two AddReference calls followed by two Release
                // calls dispose the object on the second Release.
                if (System.Threading.Interlocked.Decrement(ref refCount.ReferenceCount) <= 0)
                {
                    RefCounts.Remove(disposable);
                    disposable.Dispose();
                }
            }
        }

        public static IDisposable KeepReferences(this IDisposable disposable)
        {
            return new Reference<IDisposable>(disposable);
        }

        public static IDisposable KeepReferences(params IDisposable[] objects)
        {
            return new ReferenceGroup(objects);
        }
    }

    public sealed class Reference<T> : IDisposable where T : class, IDisposable
    {
        private T _value;

        public Reference() { }

        public Reference(T value)
        {
            _value = value;
            _value.AddReference();
        }

        public void ReAssign(T value)
        {
            // The new reference is taken before the old one is released, so reassigning the same
            // object never lets its count reach zero.
            var old = _value;
            value.AddReference();
            _value = value;
            old.Release();
        }

        public T Value => _value;


        public void Dispose()
        {
            _value.Release();
            _value = null;
        }
    }

    public sealed class ReferenceGroup : IDisposable
    {
        private readonly IEnumerable<IDisposable> _objects;

        public ReferenceGroup(IEnumerable<IDisposable> objects)
        {
            _objects = objects;
            // Each element gets one count here and one release in Dispose, which walks the same
            // sequence again.
            foreach (var disposable in _objects)
            {
                disposable.AddReference();
            }
        }

        public void Dispose()
        {
            foreach (var disposable in _objects)
            {
                disposable.Release();
            }
        }
    }

    public sealed class DisposableSource : IDisposable
    {
        private readonly Action _action;

        public DisposableSource(Action action)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public void Dispose()
        {
            // Each Dispose call runs the action again; nothing records that it has already run.
            _action();
        }
    }
}
