/*
 * Convenience overloads that reduce every call to ISemaphore's two-argument WaitAsync or to
 * Release with a count of one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melretix.Threading.Semaphore
{
    public static class SemaphoreExt
    {
        public static int Release(this ISemaphore semaphore) => semaphore.Release(1);

        public static async Task WaitAsync(this ISemaphore semaphore) => await semaphore.WaitAsync(CancellationToken.None);

        /// <summary>
        /// A timeout of -1 means "no timeout" to SemaphoreSlim, so only cancellation can end this
        /// wait early; the bool result is dropped.
        /// </summary>
        public static async Task WaitAsync(this ISemaphore semaphore, CancellationToken token) => await semaphore.WaitAsync(-1, token);

        public static async Task<bool> WaitAsync(this ISemaphore semaphore, int millisecondsTimeout) => await semaphore.WaitAsync(millisecondsTimeout, CancellationToken.None);

#pragma warning disable RCS1046 // Asynchronous method name should end with 'Async'.
        /// <summary>
        /// The cast truncates fractional milliseconds, so 2.7 ms becomes a 2 ms timeout.
        /// </summary>
        public static async Task<bool> WaitAsync(this ISemaphore semaphore, TimeSpan timeout) => await semaphore.WaitAsync((int)timeout.TotalMilliseconds, CancellationToken.None);
#pragma warning restore RCS1046 // Asynchronous method name should end with 'Async'.
    }
}
