/*
 * Runs an async delegate and, when it throws, calls it again after a delay taken from the retry
 * policy. This continues until the call succeeds, the predicate rejects the exception or the retry
 * count is used up. Both overloads share the same loop, and the generic one also returns the
 * result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ClientLibraries.Common.Retriers;
using Melretix.Api.Http;
using Melretix.Threading.Tasks;

namespace ClientLibraries.Common.Retriers
{
    public class Retrier : IRetrier
    {
        private readonly IRetryPolicy _retryPolicy;
        private readonly Predicate<Exception> _canRetry;

        public Retrier(IRetryPolicy retryPolicy, Predicate<Exception> canRetry)
        {
            _retryPolicy = retryPolicy;
            _canRetry = canRetry;
        }

        public async Task ExecuteAsync(Func<Task> func, CancellationToken cancellationToken)
        {
            var retryAttempt = 0;
            while (true)
            {
                try
                {
                    await PlatformTask.ConfigureAwaitSafe(func.Invoke(), false);
                    break;
                }
                catch (Exception ex)
                {
                    // With MaxRetriesCount 2 the delegate runs up to three times: failures at
                    // attempts 0 and 1 wait GetNextRetryDelayMs(0) and GetNextRetryDelayMs(1), and
                    // the third failure rethrows with its original stack trace.
                    if (retryAttempt >= _retryPolicy.MaxRetriesCount || !_canRetry(ex))
                    {
                        throw;
                    }
                }

                // The delay sits outside the try, so an exception from it is not retried; the
                // token is passed only to the delay, not to the delegate.
                await PlatformTask.ConfigureAwaitSafe(PlatformTask.Delay(_retryPolicy.GetNextRetryDelayMs(retryAttempt++), cancellationToken), false);
            }
        }

        public async Task<T> ExecuteAsync<T>(Func<Task<T>> func, CancellationToken cancellationToken)
        {
            var retryAttempt = 0;
            T result;
            while (true)
            {
                try
                {
                    result = await PlatformTask.ConfigureAwaitSafe<T>(func.Invoke(), false);
                    break;
                }
                catch (Exception ex)
                {
                    if (retryAttempt >= _retryPolicy.MaxRetriesCount || !_canRetry(ex))
                    {
                        throw;
                    }
                }

                await PlatformTask.ConfigureAwaitSafe(PlatformTask.Delay(_retryPolicy.GetNextRetryDelayMs(retryAttempt++), cancellationToken), false);
            }

            return result;
        }
    }
}
