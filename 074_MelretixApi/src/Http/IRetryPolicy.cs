/*
 * Sets how many retries to attempt and how long to wait before each.
 */
using System;

namespace Melretix.Api.Http
{
    [Obsolete("use Telrania.Http.Decorators.RetryHttpServiceDecorator instead")]
    public interface IRetryPolicy
    {
        int MaxRetriesCount { get; }
        int GetNextRetryDelayMs(int retryIndex);
    }
}
