using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace WebSockets.Core
{
    internal static class TaskUtils
    {
        /// <summary>
        /// A task that is cancelled when the token is; the registration is dropped once the
        /// watched task ends.
        /// </summary>
        public static Task CanceledFromCancellationToken(this CancellationToken cancellationToken, Task watchedTask)
        {
            var completionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var registration = cancellationToken.Register(() => completionSource.TrySetCanceled(cancellationToken));
            watchedTask?.ContinueWith(_ => registration.Dispose(), TaskScheduler.Default);
            return completionSource.Task;
        }
    }

    internal static class WebSocketExtensionsInternal
    {
        public static async Task<IDisposable> LockAsync(this SemaphoreSlim semaphore, CancellationToken cancellationToken)
        {
            await semaphore.WaitAsync(cancellationToken);
            return new Releaser(() => semaphore.Release());
        }

        public static void CancelSafe(this CancellationTokenSource source)
        {
            try
            {
                source.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public static void DisposeIfDisposable(this object value)
        {
            (value as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Makes the context current on this thread until the result is disposed.
        /// </summary>
        public static IDisposable SubsituteCurrentSynchronizationContext(SynchronizationContext context)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            return new Releaser(() => SynchronizationContext.SetSynchronizationContext(previous));
        }

        private sealed class Releaser : IDisposable
        {
            private Action _release;

            public Releaser(Action release)
            {
                _release = release;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _release, null)?.Invoke();
            }
        }
    }

    /// <summary>
    /// Runs posted callbacks one by one on the thread that calls RunOnCurrentThread, until
    /// CompleteAdding is called and the queue is empty. Continuations posted after that, such as
    /// those of a read abandoned on close, run on the thread pool.
    /// </summary>
    internal sealed class MessageLoopSynchronizationContext : SynchronizationContext
    {
        private readonly BlockingCollection<Tuple<SendOrPostCallback, object>> _queue =
            new BlockingCollection<Tuple<SendOrPostCallback, object>>();
        private readonly object _sync = new object();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_sync)
            {
                if (!_queue.IsAddingCompleted)
                {
                    _queue.Add(Tuple.Create(d, state));
                    return;
                }
            }
            base.Post(d, state);
        }

        public void RunOnCurrentThread()
        {
            foreach (var item in _queue.GetConsumingEnumerable())
                item.Item1(item.Item2);
        }

        public void CompleteAdding()
        {
            lock (_sync)
                _queue.CompleteAdding();
        }
    }
}
