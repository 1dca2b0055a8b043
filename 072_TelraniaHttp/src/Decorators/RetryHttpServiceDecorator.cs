/*
 * Wraps another IHttpService and re-runs a request under an IRequestRetryPolicy. Both public send
 * methods hand a closure to one generic loop. The loop calls the inner service and asks the
 * policy, after each response or exception, whether to try again. It then waits the policy's delay
 * and increments the attempt index. The loop has no limit of its own and ends only when the policy
 * declines or something outside the try throws. Dispose marks the instance disposed and disposes
 * the inner service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Response;
using Melretix.Threading.Tasks;

namespace Telrania.Http.Decorators
{
    public class RetryHttpServiceDecorator : IHttpService
    {
        private readonly IHttpService _httpService;
        private readonly IRequestRetryPolicy _retryPolicy;

        private bool _disposed;

        public RetryHttpServiceDecorator(IHttpService httpService, IRequestRetryPolicy retryPolicy)
        {
            _retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
            _httpService = httpService ?? throw new ArgumentNullException(nameof(httpService));
        }

        public Task<HttpResponseWithStringContent> GetStringResponseAsync(Request.HttpRequest request,
            CancellationToken cancellationToken)
        {
            return SendWithRetryPolicy(() => _httpService.GetStringResponseAsync(request, cancellationToken),
                cancellationToken);
        }

        public Task<HttpContentResponse> SendRequestAsync(Request.HttpRequest request, CancellationToken cancellationToken)
        {
            return SendWithRetryPolicy(() => _httpService.SendRequestAsync(request, cancellationToken),
                cancellationToken);
        }

        private async Task<T> SendWithRetryPolicy<T>(Func<Task<T>> requestAction, CancellationToken token)
            where T : HttpResponse
        {
            // The first attempt passes index 0 to the policy; after two rejected attempts the
            // third call sees index 2.
            var attemptIndex = 0;

            while (true)
            {
                // Checked on every pass, so a Dispose that happens during a retry delay stops the
                // loop before the next attempt is sent.
                if (_disposed)
                {
                    throw new ObjectDisposedException("The current instance has already been disposed."); 
                }

                try
                {
                    var response = await requestAction().ConfigureAwaitSafe();

                    // A response the policy rejects is disposed before the retry if it implements
                    // IDisposable, since only the final response is returned to the caller.
                    if (!_retryPolicy.ShouldRetryOnResponse(response, attemptIndex))
                    {
                        return response;
                    }

                    (response as IDisposable)?.Dispose();
                }
                catch (Exception e)
                {
                    // When the policy declines, throw rethrows the original exception with its
                    // stack trace; when it accepts, the exception is dropped and control falls
                    // through to the delay.
                    if (!_retryPolicy.ShouldRetryOnException(e, attemptIndex))
                    {
                        throw;
                    }
                }

                var delay = _retryPolicy.GetNextRetryDelayMs(attemptIndex);

                // A zero or negative delay retries at once; the delay runs outside the try, so
                // anything it throws goes straight to the caller without a policy check.
                if (delay > 0)
                {
                    await PlatformTask.Delay(delay, token).ConfigureAwaitSafe();
                }

                attemptIndex++;
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            _httpService?.Dispose();
        }
    }
}
