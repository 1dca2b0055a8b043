/*
 * Retries a request only when it failed with a NoResponseException, and never when any response
 * arrived. The attempt limit and delay baseline are passed through to ProgressiveDelayRetryPolicy.
 */
namespace Telrania.Http.Decorators
{
    using System;

    using Telrania.Http.Exceptions;
    using Telrania.Http.Response;

    public sealed class NoResponseRetryPolicy : ProgressiveDelayRetryPolicy
    {
        private const int DefaultMaxRetryAttemptsCount = 3;

        private const int DefaultDelayBaselineMs = 100;
        
        public NoResponseRetryPolicy(
            int maxRetryAttemptsCount = DefaultMaxRetryAttemptsCount,
            int delayBaselineMs = DefaultDelayBaselineMs)
            : base(maxRetryAttemptsCount, delayBaselineMs)
        {
        }
        
        public override bool ShouldRetryOnResponse(HttpResponse response, int attemptIndex)
        {
            // Any received response, whatever its status, ends retrying under this policy.
            return false;
        }

        public override bool ShouldRetryOnException(Exception exception, int attemptIndex)
        {
            // The limit is checked first, and exceptions of any other type are never retried.
            return !IsAttemptsLimitReached(attemptIndex)
                && exception is NoResponseException;
        }
    }
}
