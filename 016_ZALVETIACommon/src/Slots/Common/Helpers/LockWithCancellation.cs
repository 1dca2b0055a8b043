using System;
using System.Threading;
using System.Threading.Tasks;

namespace Slots.Common.Helpers
{
    /// <summary>
    /// An async lock: one holder at a time, the others wait their turn. Cancelling (or disposing
    /// the lock) ends every wait with OperationCanceledException.
    /// </summary>
    public sealed class LockWithCancellation : IDisposable
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
        private readonly CancellationTokenSource _disposed = new CancellationTokenSource();

        /// <summary>
        /// Waits for the lock; disposing the result lets the next waiter in.
        /// </summary>
        public async Task<IDisposable> ExecuteWithCancellationAsync(CancellationToken token = default)
        {
            using (CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(token, _disposed.Token))
            {
                await _semaphore.WaitAsync(linked.Token).ConfigureAwait(false);
            }
            return new SemaphoreSlimExtensions.Releaser(_semaphore);
        }

        /// <summary>
        /// Ends the waits that are still pending.
        /// </summary>
        public void Dispose()
        {
            _disposed.Cancel();
        }
    }
}
