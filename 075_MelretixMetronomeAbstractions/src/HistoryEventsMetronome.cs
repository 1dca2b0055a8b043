/*
 * Keeps the most recent published events in memory, up to a fixed count, for later read-back
 * through GetStoredEvents.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Melretix.Metronome.Abstractions
{
	internal class HistoryEventsMetronome : IMetronome
	{
		private readonly int _limit;
		private readonly ConcurrentQueue<IMetronomeEvent> _events = new ConcurrentQueue<IMetronomeEvent>();

		public HistoryEventsMetronome(int limit)
		{
			_limit = limit;
		}

		public void Publish(IMetronomeEvent e)
		{
			// With limit 1000, the 1001st event first removes the oldest, keeping 1000.
			if(_events.Count >= _limit)
			{
				_events.TryDequeue(out IMetronomeEvent result);
			}

			_events.Enqueue(e);
		}

		public IEnumerable<IMetronomeEvent> GetStoredEvents()
		{
			return _events;
		}
	}
}
