/*
 * Lets one item run at a time. Proceed(item) hands the item back and marks the manager busy when
 * it is idle, or queues the item and returns null. Proceed() is called when the current item
 * finishes: it returns the next queued item or clears the busy flag. While IsStop is set, both
 * calls return null, and Proceed(item) drops its item.
 */
using System.Collections.Generic;

namespace MinigameEngine.Core.Helpers
{
	/// <summary>
	///     Представляет менеджер очерди, который управляет элементами очереди и определяет, можно ли инициировать очередной
	///     элемент очереди
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class QueueManager<T> where T : class
	{
		private readonly Queue<T> _queue = new Queue<T>();
		public bool IsStop = false;

		public bool IsBusy { get; private set; }

		public T Proceed(T item)
		{
			if (IsStop)
			{
				return null;
			}

			if (IsBusy)
			{
				_queue.Enqueue(item);
				return null;
			}

			IsBusy = true;
			return item;
		}

		public T Proceed()
		{
			if (IsStop)
			{
				return null;
			}

			if (_queue.Count > 0)
			{
				IsBusy = true;
				return _queue.Dequeue();
			}

			IsBusy = false;
			return null;
		}

		/// <summary>
		/// Adds items without touching IsBusy, so they wait for the next parameterless Proceed
		/// call.
		/// </summary>
		public void Enqueue(T item)
		{
			_queue.Enqueue(item);
		}

		public void Enqueue(IEnumerable<T> items)
		{
			foreach (T item in items)
			{
				Enqueue(item);
			}
		}

		public void Clear()
		{
			_queue.Clear();
			IsBusy = false;
		}
	}
}
