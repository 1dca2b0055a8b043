/*
 * Implements ISemaphore by passing every member straight to a wrapped SemaphoreSlim, so its
 * counting, timeout and exception rules apply unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melretix.Threading.Semaphore
{
    internal class MobileSemaphore : ISemaphore
    {
        private readonly SemaphoreSlim _semaphore;

        public int CurrentCount => _semaphore.CurrentCount;

        /// <summary>
        /// SemaphoreSlim rejects a negative initialCount, an initialCount above maxCount, and a
        /// maxCount below one.
        /// </summary>
        public MobileSemaphore(int initialCount, int maxCount = Int32.MaxValue) => _semaphore = new SemaphoreSlim(initialCount, maxCount);

        public Task<bool> WaitAsync(int millisecondsTimeout, CancellationToken token) => _semaphore.WaitAsync(millisecondsTimeout, token);

        /// <summary>
        /// Returns the count before the release; a count that would pass maxCount throws
        /// SemaphoreFullException.
        /// </summary>
        public int Release(int releaseCount) => _semaphore.Release(releaseCount);

        public void Dispose() => _semaphore.Dispose();
    }
}
