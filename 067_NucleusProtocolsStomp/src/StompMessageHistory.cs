/*
 * Remembers the most recent message ids in a fixed-size FIFO, evicting the oldest when full; e.g.
 * with capacity 100, adding a 101st id drops the first. Contains scans the whole queue.
 */
using System.Collections.Generic;

namespace Nucleus.Protocols.Stomp
{
	public class StompMessageHistory
	{
		private const int HistoryCapacity = 100;

		private readonly Queue<string> _queue;
		private readonly int _capacity;

		public StompMessageHistory(int capacity = HistoryCapacity)
		{
			_capacity = capacity;
			_queue = new Queue<string>(capacity);
		}

		public void Add(string messageId)
		{
			if (_queue.Count >= _capacity)
				_queue.Dequeue();

			_queue.Enqueue(messageId);
		}

		public bool Contains(string messageId)
		{
			return _queue.Contains(messageId);
		}
	}
}
