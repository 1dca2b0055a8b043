/*
 * Extends the object pool so that disposing the pool pops each object still held on its stack and
 * disposes it, while holding a lock on the stack.
 */
using System;

namespace Evtero.Utils
{
    public class DiposableObjectPool<TObject, TCreator> : ObjectPool<TObject, TCreator>, IDisposable where TObject : class, IDisposable where TCreator : struct, ICreator<TObject>
    {
        public DiposableObjectPool(int capacity) : base(capacity)
        {

        }

        public void Dispose()
        {
            lock (Stack)
            {
                // Popping as it goes leaves the stack empty, so a second Dispose call finds
                // nothing left to dispose.
                while (Stack.Count > 0)
                {
                    Stack.Pop().Dispose();
                }
            }
        }
    }
}
