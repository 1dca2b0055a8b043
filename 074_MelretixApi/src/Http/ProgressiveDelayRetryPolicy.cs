/*
 * Retry policy whose delay doubles with each attempt from a baseline; the defaults are three
 * retries and one second.
 */
using System;

namespace Melretix.Api.Http
{
    [Obsolete("use Telrania.Http.Decorators.RetryHttpServiceDecorator instead")]
    public class ProgressiveDelayRetryPolicy : IRetryPolicy
    {
        private const int DefaultMaxRetriesCount = 3;
        private const int DefaultDelayBaselineMs = 1000;

        private readonly int _delayBaselineMs;

        public ProgressiveDelayRetryPolicy(int maxRetriesCount = DefaultMaxRetriesCount, int delayBaselineMs = DefaultDelayBaselineMs)
        {
            MaxRetriesCount = maxRetriesCount;
            _delayBaselineMs = delayBaselineMs;
        }

        public int MaxRetriesCount { get; }
        public int GetNextRetryDelayMs(int retryIndex)
        {
            // Shifting left by the index doubles the delay per attempt: with 1000 ms, indices 0, 1
            // and 2 give 1000, 2000 and 4000 ms.
            return _delayBaselineMs << retryIndex;
        }
    }
}
