/*
 * Retry policy that allows zero retries, so the decorator rethrows the first retryable failure
 * without asking for a delay.
 */
using System;

namespace Melretix.Api.Http
{
    [Obsolete("use Telrania.Http.Decorators.RetryHttpServiceDecorator instead")]
    public class NoRetryPolicy : IRetryPolicy
    {
        public int MaxRetriesCount => 0;
        public int GetNextRetryDelayMs(int retryIndex)
        {
            return 0;
        }
    }
}
