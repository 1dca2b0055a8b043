/*
 * Keeps reusable objects in a first-in, first-out queue that the constructor fills with
 * initialCapacity items from the factory. TakeOne hands out a queued object or builds a new one,
 * Return puts an object back, and Dispose disposes what is still queued.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Core.Utils
{
	public class ObjectPool<T>: IDisposable
	{
		private readonly Func<T> _factory;
		private readonly Queue<T> _queue;

		public ObjectPool(Func<T> factory, int initialCapacity)
		{
			_factory = factory;
			_queue = new Queue<T>(initialCapacity);

			// Fills the pool up front. A capacity of zero leaves the queue empty, so every early
			// TakeOne falls through to the factory.
			for (var _ = 0; _ < initialCapacity; _++)
			{
				_queue.Enqueue(_factory());
			}
		}

		public T TakeOne()
		{
			if (_queue.Count > 0)
			{
				return _queue.Dequeue();
			}
			// Creates a new object when the queue is empty, so taking never fails and the pool
			// grows as needed.
			return _factory();
		}

		public void Return(T obj)
		{
			_queue.Enqueue(obj);
		}

		public void Dispose()
		{
			// Only objects that are in the queue at this moment and implement IDisposable are
			// disposed; objects still taken out are not touched.
			foreach (var disposable in _queue.OfType<IDisposable>())
			{
				disposable.Dispose();
			}
		}

		[Conditional("DEV_BUILD")]
		private void VerifyIfInPool(T objectToReturn)
		{
			foreach (var pooled in _queue)
			{
				//VerifyIfInPool isn't enough if we're
				//dealing with value types or string...
				if (ReferenceEquals(objectToReturn, pooled))
				{
					throw new AppException("Object is already returned to pool");
				}
			}
		}
	}
}
