/*
 * Limits how many requests run at once through an inner IHttpService. Both send methods go through
 * one helper. That helper waits on a SemaphoreSlim sized by maxRequestCount, calls the inner
 * service and gives the slot back in a finally block. Dispose disposes both the inner service and
 * the semaphore.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Response;
using Melretix.Threading.Tasks;

namespace Telrania.Http.Decorators
{
    public class ThrottlingDecorator : IHttpService
    {
        private readonly IHttpService _httpService;
        private readonly SemaphoreSlim _semaphore;

        private bool _disposed;

        public ThrottlingDecorator(IHttpService httpService, int maxRequestCount)
        {
            _httpService = httpService ?? throw new ArgumentNullException(nameof(httpService));
            // maxRequestCount is the initial count; SemaphoreSlim throws
            // ArgumentOutOfRangeException if it is negative, and zero leaves every caller waiting
            // until its token is cancelled.
            _semaphore = new SemaphoreSlim(maxRequestCount);
        }

        public async Task<HttpResponseWithStringContent> GetStringResponseAsync(Request.HttpRequest request, CancellationToken cancellationToken)
        {
            return await DecorateAsync(_httpService.GetStringResponseAsync, request, cancellationToken).ConfigureAwaitSafe();
        }

        public async Task<HttpContentResponse> SendRequestAsync(Request.HttpRequest request, CancellationToken cancellationToken) 
        {
            return await DecorateAsync(_httpService.SendRequestAsync, request, cancellationToken).ConfigureAwaitSafe();
        }

        private async Task<T> DecorateAsync<T>(Func<Request.HttpRequest, CancellationToken, Task<T>> func, Request.HttpRequest request, CancellationToken cancellationToken)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("The current instance has already been disposed.");
            }

            // The wait is outside the try, so a caller cancelled while queued never reaches the
            // inner service and has no slot to release.
            await _semaphore.WaitAsync(cancellationToken).ConfigureAwaitSafe();
            try
            {
                return await func(request, cancellationToken);
            }
            finally
            {
                // Release is skipped once the decorator is disposed, because Dispose also disposes
                // the semaphore and a request finishing afterwards would otherwise call Release on
                // it.
                if (!_disposed)
                {
                    _semaphore.Release();
                }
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
            _semaphore.Dispose();
        }
    }
}
