/*
 * Wraps another IAuthorizationService and gives each Authorize or ProlongSession attempt its own
 * timeout. An attempt is retried only when its timeout cancels it, not when the caller's token
 * does. Caller cancellation and every other exception propagate immediately without a retry.
 * Attempts follow each other with no delay, and TransportsSettings is read straight from the
 * wrapped service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Nucleus.Dto;
using Nucleus.Endpoint;
using Nucleus.Logging;

namespace Nucleus.Authorization
{
    public class RetryAuthorizationServiceDecorator : IAuthorizationService
    {
        private static readonly Logger Log = LogManager.GetLogger("RetryAuthorizationServiceDecorator");
        
        private readonly TimeSpan _timeout;
        private readonly int _retriesCount;
        private readonly IAuthorizationService _service;
        private readonly LogContext _logContext;

        public TransportSettings[] TransportsSettings => _service.TransportsSettings;

        /// <summary>
        /// With the defaults, each attempt gets 10 seconds and up to 3 retries follow the first
        /// try, which makes 4 attempts at most.
        /// </summary>
        public RetryAuthorizationServiceDecorator(IAuthorizationService service, LogContext logContext, int timeoutMs = 10000, int retriesCount = 3)
        {
            _service = service;
            _timeout = TimeSpan.FromMilliseconds(timeoutMs);
            _retriesCount = retriesCount;
            _logContext = logContext;
        }

        public Task<IConnectionEndpoint> Authorize(IConnectionEndpoint endpoint, CancellationToken cancellationToken)
        {
            return ExecuteWithRetry(_service.Authorize, endpoint, cancellationToken);
        }
        
        public Task<IConnectionEndpoint> ProlongSession(IConnectionEndpoint endpoint, CancellationToken cancellationToken)
        {
            return ExecuteWithRetry(_service.ProlongSession, endpoint, cancellationToken);            
        }

        private async Task<IConnectionEndpoint> ExecuteWithRetry(Func<IConnectionEndpoint, CancellationToken, Task<IConnectionEndpoint>> auth, 
            IConnectionEndpoint endpoint,
            CancellationToken cancellationToken)
        {
            // Trace with the count set to 3: each timeout decrements it, 3→2→1→0, and the fourth
            // timeout finds 0 and throws; with the count set to 0 only one attempt is made.
            var retries = _retriesCount;

            while (true)
            {
                // A new linked source per attempt gives each try a full timeout while still
                // observing the caller's token.
                using (var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    try
                    {
                        cancellationTokenSource.CancelAfter(_timeout);
                        var updatedEndpoint = await auth(endpoint,
                                cancellationTokenSource.Token)
                            .ConfigureAwait(false);
                        return updatedEndpoint;
                    }
                    catch (OperationCanceledException) when (cancellationTokenSource.IsCancellationRequested &&
                                                             !cancellationToken.IsCancellationRequested)
                    {
                        // The filter lets through only cancellations that come from the
                        // per-attempt timeout while the caller's token is still live.
                        Log.Info(_logContext, $"Operation canceled by timeout");
                    }
                }

                if (retries-- > 0)
                    continue;
                
                // Reached only after every attempt has timed out; the last
                // OperationCanceledException is not attached to the thrown exception.
                Log.Error(_logContext, $"Failed to perform operation with retries");
                throw new AuthorizationRetriesFailedException($"Failed to perform operation with retries");
            }
        }
    }
}
