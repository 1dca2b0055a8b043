/*
 * Keeps a locked list of two-argument handlers. Removal drops only the last matching entry, so a
 * handler added twice stays registered once. Invoke copies the list under the lock and calls the
 * handlers outside it, in the order they were added.
 */
using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Core.Utils
{
	public class CovariantEvent<T>
	{
		public event Action<T,T> Event
		{
			add
			{
				lock (_lock)
				{
					_events.Add(value);
				}
			}

			remove
			{
				lock (_lock)
				{
					var idx = _events.FindLastIndex(x => x == value);
					if (idx >= 0)
					{
						_events.RemoveAt(idx);
					}
				}
			}
		}

		public void Invoke(T arg1, T arg2)
		{
			Action<T, T>[] handlers = null;

			lock (_lock)
			{
				handlers = _events.ToArray();
			}

			foreach (var handler in handlers)
			{
				handler.Invoke(arg1, arg2);
			}
		}

		private readonly List<Action<T, T>> _events = new List<Action<T, T>>();
		private readonly object _lock = new object();
	}
}
