/*
 * Pools reusable objects behind a lock on the internal queue. TakeOne dequeues a pooled object or,
 * when the pool is empty, builds a new one with the factory. Return enqueues any object, with no
 * limit on size. Dispose disposes only the queued objects that implement IDisposable, so objects
 * currently taken out are left alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Core.Utils
{
    public class ThreadSafeObjectPool<T> : IDisposable
    {
        private readonly Func<T> _factory;
        private readonly Queue<T> _queue;

        public ThreadSafeObjectPool(Func<T> factory, int initialCapacity)
        {
            _factory = factory;
            _queue = new Queue<T>(initialCapacity);

            // The pool is filled without the lock because no other thread can reach it while the
            // constructor runs.
            for (var i = 0; i < initialCapacity; i++)
            {
#pragma warning disable 8604
                _queue.Enqueue(_factory());
#pragma warning restore 8604
            }
        }
        
        public T TakeOne()
        {
            lock (_queue)
            {
                if (_queue.Count > 0)
                    return _queue.Dequeue();
            }
            
#pragma warning disable 8603
            // The factory runs outside the lock, so slow construction does not block other threads
            // that are taking or returning objects.
            return _factory();
#pragma warning restore 8603
        }

        public void Return(T obj)
        {
            lock (_queue)
            {
                _queue.Enqueue(obj);
            }
        }
        
        public void Dispose()
        {
            lock (_queue)
            {
                foreach (var disposable in _queue.OfType<IDisposable>())
                    disposable.Dispose();
            }
        }
    }
}
