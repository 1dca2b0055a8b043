/*
 * Base for retry policies that cap the number of attempts and double the wait after each one;
 * subclasses decide which responses and exceptions are worth retrying.
 */
using System;
using Telrania.Http.Response;

namespace Telrania.Http.Decorators
{
    public abstract class ProgressiveDelayRetryPolicy : IRequestRetryPolicy
    {
        private readonly int _delayBaselineMs;
        private readonly int _maxRetryAttemptsCount;

        public ProgressiveDelayRetryPolicy(int maxRetryAttemptsCount, int delayBaselineMs)
        {
            _maxRetryAttemptsCount = maxRetryAttemptsCount;
            _delayBaselineMs = delayBaselineMs;
        }

        public virtual int GetNextRetryDelayMs(int attemptIndex)
        {
            // The baseline is shifted left by the attempt index, so with a 100 ms baseline
            // attempts 0, 1 and 2 wait 100, 200 and 400 ms.
            return _delayBaselineMs << attemptIndex;
        }

        public abstract bool ShouldRetryOnResponse(HttpResponse response, int attemptIndex);

        public abstract bool ShouldRetryOnException(Exception exception, int attemptIndex);

        public bool IsAttemptsLimitReached(int attemptIndex)
        {
            // With a limit of 3, indexes 0 to 2 are allowed and index 3 reports the limit as
            // reached.
            return attemptIndex >= _maxRetryAttemptsCount;
        }
    }
}
