/*
 * IHttpService decorator that runs a request again when it fails with no response or with a 5xx
 * ApiResponseException, waiting between tries as the retry policy sets. Both request methods go
 * through one generic loop. The attempt counter is local to each call, so concurrent requests
 * share no retry state. Disposing the decorator disposes the wrapped service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Exceptions;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Melretix.Api.Exceptions;
using Melretix.Threading.Tasks;

namespace Melretix.Api.Http
{
    [Obsolete("use Telrania.Http.Decorators.RetryHttpServiceDecorator instead")]
    public class RetryHttpServiceDecorator : IHttpService
    {
        private readonly IHttpService _httpService;
        private readonly IRetryPolicy _retryPolicy;

        public RetryHttpServiceDecorator(IHttpService httpService, IRetryPolicy retryPolicy)
        {
            _httpService = httpService;
            _retryPolicy = retryPolicy;
        }

        public void Dispose()
        {
            _httpService.Dispose();
        }

        public Task<HttpResponseWithStringContent> GetStringResponseAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            // The lambda lets the loop start a new request task on each attempt instead of
            // awaiting the failed one again.
            return SendWithRetryPolicy(() =>
            {
                return _httpService.GetStringResponseAsync(request, cancellationToken);
            });
        }

        public Task<HttpContentResponse> SendRequestAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            return SendWithRetryPolicy(() =>
            {
                return _httpService.SendRequestAsync(request, cancellationToken);
            });
        }

        private async Task<T> SendWithRetryPolicy<T>(Func<Task<T>> requestAction)
        {
            var retryAttemptNumber = 0;

            while (true)
            {
                try
                {
                    return await requestAction().ConfigureAwaitSafe();
                }
                catch (Exception ex) when (NeedRetry(ex))
                {
                    // With MaxRetriesCount 3 the request runs at most four times, using delay
                    // indices 0, 1 and 2; the fourth failure is rethrown.
                    if (retryAttemptNumber < _retryPolicy.MaxRetriesCount)
                    {
                        await PlatformTask.Delay(_retryPolicy.GetNextRetryDelayMs(retryAttemptNumber)).ConfigureAwaitSafe();
                        retryAttemptNumber++;
                    }
                    else throw;
                }
            }
        }

        private static bool NeedRetry(Exception exception)
        {
            if (exception is NoResponseException) return true;
            // Only status codes 500 to 599 count; 4xx errors are not retried.
            if (exception is ApiResponseException ex && ex.Response.StatusCode >= 500 && ex.Response.StatusCode < 600) return true;
            return false;
        }
    }
}
