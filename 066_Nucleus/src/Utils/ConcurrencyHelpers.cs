/*
 * Provides two helpers for replacing or cancelling async primitives. RenewCancellationTokenSource
 * atomically installs a fresh CancellationTokenSource in a shared field and cancels the one it
 * displaced, signalling work tied to the old token while new work uses the new one.
 * CancelTaskCompletionSource tries to cancel a TaskCompletionSource; if the task had already
 * succeeded with a non-null value, it passes that value to a cleanup callback. Failures along that
 * path are logged at debug level and not rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Logging;

namespace Nucleus.Utils
{
    public static class ConcurrencyHelpers
    {
        private static readonly Logger Log = LogManager.GetLogger(nameof(ConcurrencyHelpers));
        private static readonly LogContext LogContext = new LogContext(nameof(ConcurrencyHelpers));

        /// <summary>
        /// Returns the source that is now stored in location. The replaced source is cancelled here
        /// but not disposed.
        /// </summary>
        public static CancellationTokenSource RenewCancellationTokenSource(ref CancellationTokenSource location)
        {
            var newCts = new CancellationTokenSource();
            // The exchange hands each concurrent caller a distinct previous source, so each old
            // source is cancelled by a single caller.
            var prevCts = Interlocked.Exchange(ref location, newCts);
            try
            {
                prevCts?.Cancel();
            }
            catch (Exception)
            {
                // If cancelling the old source throws, the old source is put back in location and
                // the new one is disposed before rethrowing.
                if (Interlocked.CompareExchange(ref location, prevCts, newCts) == newCts)
                    newCts.Dispose();
                throw;
            }

            return newCts;
        }

        public static async Task CancelTaskCompletionSource<T>(TaskCompletionSource<T> taskCompletionSource, Func<T, Task> disposePreviousValueCallback)
        {
            // TrySetCanceled returns true only if the task was still pending, and in that case
            // there is no value to clean up. A null source or a null callback also ends the method
            // early.
            if (taskCompletionSource == null || taskCompletionSource.TrySetCanceled() || disposePreviousValueCallback == null)
                return;

            try
            {
                // Result does not block here, because the task has already finished. If the task
                // faulted or was cancelled, Result throws, and the outer catch logs the exception.
                var value = taskCompletionSource.Task.Result;
                if (value == null)
                    return;

                try
                {
                    await disposePreviousValueCallback(value);
                }
                catch (Exception e)
                {
                    Log.Debug(LogContext, "Exception on pre destroy action", e);
                }
            }
            catch (Exception e)
            {
                Log.Debug(LogContext, "Task completed with exception", e);
            }
        }
    }
}
