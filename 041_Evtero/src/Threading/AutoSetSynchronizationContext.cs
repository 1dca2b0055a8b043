using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Evtero.Threading
{
	/// <summary>
	/// The synchronization context of a worker thread: work posted from anywhere waits in a queue
	/// that Run works through on the worker, in order, setting this context as the thread's current
	/// one before each item (so what an item awaits comes back here). Send from the worker runs at
	/// once; from another thread it waits until the worker has run it. With createNewOnCopy,
	/// CreateCopy gives a new context over the same queue instead of this one.
	/// </summary>
	public class AutoSetSynchronizationContext : SynchronizationContext
	{
		private readonly WorkQueue _queue;
		private readonly bool _createNewOnCopy;

		public AutoSetSynchronizationContext(bool createNewOnCopy)
		{
			_queue = new WorkQueue();
			_createNewOnCopy = createNewOnCopy;
		}

		private AutoSetSynchronizationContext(AutoSetSynchronizationContext source)
		{
			_queue = source._queue;
			_createNewOnCopy = source._createNewOnCopy;
		}

		public override void Post(SendOrPostCallback d, object state) => _queue.Add(new WorkItem(d, state, null));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (Environment.CurrentManagedThreadId == _queue.ThreadId)
			{
				d(state);
				return;
			}
			using (var done = new ManualResetEventSlim())
			{
				_queue.Add(new WorkItem(d, state, done));
				done.Wait();
			}
		}

		public override SynchronizationContext CreateCopy() => _createNewOnCopy ? new AutoSetSynchronizationContext(this) : this;

		/// <summary>
		/// Runs the posted work on the calling thread, waiting for more, until the token is cancelled;
		/// work left in the queue then stays there.
		/// </summary>
		public void Run(CancellationToken token)
		{
			_queue.ThreadId = Environment.CurrentManagedThreadId;
			try
			{
				while (_queue.Take(token, out var item))
				{
					SetSynchronizationContext(this);
					item.Run();
				}
			}
			finally
			{
				_queue.ThreadId = -1;
			}
		}

		/// <summary>
		/// Hands the work still queued on to another environment, in order, to run there.
		/// </summary>
		public void HandOn(IMarshaller marshaller)
		{
			while (_queue.TryTake(out var item))
			{
				marshaller.MarshalAsync(item.Run);
			}
		}

		private sealed class WorkQueue
		{
			private readonly ConcurrentQueue<WorkItem> _items = new ConcurrentQueue<WorkItem>();
			private readonly SemaphoreSlim _count = new SemaphoreSlim(0);

			public volatile int ThreadId = -1;

			public void Add(WorkItem item)
			{
				_items.Enqueue(item);
				_count.Release();
			}

			public bool TryTake(out WorkItem item) => _items.TryDequeue(out item);

			/// <summary>
			/// Waits for an item; false once the token is cancelled. A count left by an item that
			/// was handed on finds the queue empty and waits again.
			/// </summary>
			public bool Take(CancellationToken token, out WorkItem item)
			{
				while (!token.IsCancellationRequested)
				{
					try
					{
						_count.Wait(token);
					}
					catch (OperationCanceledException)
					{
						break;
					}
					if (_items.TryDequeue(out item))
					{
						return true;
					}
				}
				item = default;
				return false;
			}
		}

		private readonly struct WorkItem
		{
			private readonly SendOrPostCallback _callback;
			private readonly object _state;
			private readonly ManualResetEventSlim _done;

			public WorkItem(SendOrPostCallback callback, object state, ManualResetEventSlim done)
			{
				_callback = callback;
				_state = state;
				_done = done;
			}

			/// <summary>
			/// A waiting Send is released even when the callback throws.
			/// </summary>
			public void Run()
			{
				try
				{
					_callback(_state);
				}
				finally
				{
					_done?.Set();
				}
			}
		}
	}
}
