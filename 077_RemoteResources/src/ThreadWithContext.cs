using System;
using System.Collections.Concurrent;
using System.Threading;
using XLog;

namespace RemoteResources
{
    /// <summary>
    /// A background thread that runs the callbacks posted to it one at a time, in order; it is the
    /// synchronization context of the code it runs, so awaits there resume on it.
    /// </summary>
    public sealed class ThreadWithContext : SynchronizationContext, IDisposable
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(ThreadWithContext));
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue =
            new BlockingCollection<(SendOrPostCallback, object)>();

        public ThreadWithContext(string name)
        {
            new Thread(Run) { IsBackground = true, Name = name }.Start();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            try
            {
                _queue.Add((d, state));
            }
            catch (InvalidOperationException)
            {
                // Disposed: nothing runs any more.
            }
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception e)
                {
                    Log.Error("Posted callback failed", e);
                }
            }
        }
    }
}
