using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrania.Http.Utils
{
    /// <summary>
    /// Pool of re-usable objects, to reduce object allocation.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class ObjectPool<T> : IDisposable
    {
        private readonly Func<T> _factory;
        private readonly Queue<T> _queue;
        
        public ObjectPool(Func<T> factory, int initialCapacity)
        {
            _factory = factory;
            _queue = new Queue<T>(initialCapacity);

            for (var i = 0; i < initialCapacity; i++)
            {
                _queue.Enqueue(_factory());
            }
        }

        public T TakeOne()
        {
            // Get returns an element that is in the collection 
            // and removes it from the collection.
            if(_queue.Count > 0)
            {
                return _queue.Dequeue();
            }
            else
            {
                return _factory();
            }
        }

        public void Return(T obj)
        {
            // Add the object right back to the pool
            _queue.Enqueue(obj);
        }

        public void Dispose()
        {
            foreach (var disposable in _queue.OfType<IDisposable>())
            {
                disposable.Dispose();
            }
        }
    }
}
