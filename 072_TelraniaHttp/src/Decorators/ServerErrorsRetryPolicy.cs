/*
 * Decides retries on 5xx server errors, passing its attempt limit and delay baseline (default 3
 * and 500 ms) to its base class. Exceptions are never retried.
 */
using System;
using Telrania.Http.Response;

namespace Telrania.Http.Decorators
{
    public sealed class ServerErrorsRetryPolicy : ProgressiveDelayRetryPolicy
    {
        private const int DefaultMaxAttemptsCount = 3;
        private const int DefaultDelayBaselineMs = 500;

        public ServerErrorsRetryPolicy(
            int maxRetryAttemptsCount = DefaultMaxAttemptsCount, int delayBaselineMs = DefaultDelayBaselineMs
        ) : base(maxRetryAttemptsCount, delayBaselineMs)
        {
        }

        public override bool ShouldRetryOnResponse(HttpResponse response, int attemptIndex)
        {
            // Only codes 500 through 599 qualify, and the limit check short-circuits first.
            return !IsAttemptsLimitReached(attemptIndex)
                   && response.StatusCode > 499
                   && response.StatusCode < 600;
        }

        public override bool ShouldRetryOnException(Exception exception, int attemptIndex)
        {
            return false;
        }
    }
}
