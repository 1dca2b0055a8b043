using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace UserService.API.Utils
{
    /// <summary>
    /// Object Pool implementation.
    /// </summary>
    /// <typeparam name="T">Type of memorized object</typeparam>
    public class ObjectPool<T> : IDisposable
    {
        /// <summary>
        /// This pool is not thread-safe. Callers must synchronize access, as StringBuilderPool
        /// does.
        /// </summary>
        private readonly Func<T> _factory;
        private readonly Queue<T> _queue;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectPool{T}"/> class.
        /// </summary>
        /// <param name="factory">Object producer method.</param>
        /// <param name="initialCapacity">Initial number of cached objects.</param>
        public ObjectPool(Func<T> factory, int initialCapacity)
        {
            _factory = factory;
            _queue = new Queue<T>(initialCapacity);

            // The pool is filled up front with the number of objects given by initialCapacity.
            // Zero means objects are created only when requested.
            for (int i = 0; i < initialCapacity; ++i)
            {
                _queue.Enqueue(_factory());
            }
        }

        /// <summary>
        /// Takes one object from the pool or creates a new one if the pool is empty.
        /// </summary>
        /// <returns>One of object from the list.</returns>
        public T TakeOne()
        {
            if (_queue.Count > 0)
            {
                return _queue.Dequeue();
            }
            // When the pool is empty, a new object is created, so TakeOne never blocks. Objects
            // created this way are added to the pool only if returned.
            return _factory();
        }

        /// <summary>
        /// Returns object to the pool.
        /// </summary>
        /// <param name="obj">Returned object</param>
        public void Return(T obj)
        {
            // Null returns are ignored so the queue never holds null.
            if (obj == null)
            {
                return;
            }

            Queue<T> queue = _queue;
            queue.Enqueue(obj);
        }

        /// <summary>
        /// Releases all resource used by <see cref="ObjectPool{T}"/>.
        /// </summary>
        public void Dispose()
        {
            // Only objects currently in the pool are disposed. Objects that have been taken out
            // and not returned are left alone.
            var disposables = _queue.OfType<IDisposable>();
            foreach (var disposable in disposables)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// Verification if object is in the pool.
        /// </summary>
        /// <param name="objectToReturn">Verified object.</param>
        /// <exception cref="InvalidOperationException">If object is already in the pool. Only for DEV build.</exception>
        [Conditional("DEV_BUILD")]
        void VerifyIfInPool(T objectToReturn)
        {
            // This runs only when the DEV_BUILD symbol is defined. Otherwise, calls to it are
            // removed by the Conditional attribute.
            foreach (var pooled in _queue)
            {
                if (ReferenceEquals(pooled, objectToReturn))
                {
                    throw new InvalidOperationException("Object is already returned to pool");
                }
            }
        }
    }
}
