using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Evtero.Threading
{
    /// <summary>
    /// A synchronization context for a loop thread: work posted from anywhere waits in a queue
    /// until the loop calls Process. Send from the loop thread runs at once; from another thread it
    /// waits until the loop has run it. With createNewOnCopy, CreateCopy gives a new context over
    /// the same queue instead of this one.
    /// </summary>
    public class ThreadSyncContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<WorkItem> _queue;
        private readonly bool _createNewOnCopy;
        private int _loopThreadId = -1;

        public ThreadSyncContext(bool createNewOnCopy)
        {
            _queue = new ConcurrentQueue<WorkItem>();
            _createNewOnCopy = createNewOnCopy;
        }

        private ThreadSyncContext(ThreadSyncContext source)
        {
            _queue = source._queue;
            _createNewOnCopy = source._createNewOnCopy;
            _loopThreadId = source._loopThreadId;
        }

        public int PendingCount => _queue.Count;

        /// <summary>
        /// Makes the calling thread the loop thread before its first Process, so a Send from it runs at once.
        /// </summary>
        public void AssignThread() => _loopThreadId = Environment.CurrentManagedThreadId;

        public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue(new WorkItem(d, state, null));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == _loopThreadId)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                _queue.Enqueue(new WorkItem(d, state, done));
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => _createNewOnCopy ? new ThreadSyncContext(this) : this;

        /// <summary>
        /// Runs the work queued so far on the calling thread, which becomes the loop thread. Work
        /// queued while it runs waits for the next call.
        /// </summary>
        public void Process()
        {
            _loopThreadId = Environment.CurrentManagedThreadId;
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                for (int count = _queue.Count; count > 0 && _queue.TryDequeue(out var item); count--)
                {
                    try
                    {
                        item.Callback(item.State);
                    }
                    finally
                    {
                        item.Done?.Set();
                    }
                }
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        private readonly struct WorkItem
        {
            public readonly SendOrPostCallback Callback;
            public readonly object State;
            public readonly ManualResetEventSlim Done;

            public WorkItem(SendOrPostCallback callback, object state, ManualResetEventSlim done)
            {
                Callback = callback;
                State = state;
                Done = done;
            }
        }
    }
}
