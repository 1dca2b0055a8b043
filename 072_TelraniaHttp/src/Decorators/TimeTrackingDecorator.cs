/*
 * Measures how long each request takes through an inner IHttpService and reports the time to an
 * ITimeTrackingLogger. Both send methods delegate to one helper that starts a Stopwatch and awaits
 * the inner call. It then reports the elapsed milliseconds with the response, or with the request
 * and exception before rethrowing. Dispose only forwards to the inner service.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Request;
using Melretix.Threading.Tasks;

namespace Telrania.Http.Decorators
{
    public class TimeTrackingDecorator : IHttpService
    {
        private readonly IHttpService _service;
        private readonly ITimeTrackingLogger _logger;

        public TimeTrackingDecorator(IHttpService service, ITimeTrackingLogger logger)
        {
            // The arguments are stored as given without a null check, so a null service or logger
            // shows up as an exception only once a request is sent.
            _service = service;
            _logger = logger;
        }

        public Task<Response.HttpResponseWithStringContent> GetStringResponseAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            return Execute(_service.GetStringResponseAsync, request, cancellationToken);
        }

        public Task<Response.HttpContentResponse> SendRequestAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            return Execute(_service.SendRequestAsync, request, cancellationToken);
        }

        private async Task<T> Execute<T>(Func<HttpRequest, CancellationToken, Task<T>> sendAsync, HttpRequest request, CancellationToken cancellationToken) where T : Response.HttpResponse
        {
            var timer = Stopwatch.StartNew();
            T response;
            try
            {
                response = await sendAsync(request, cancellationToken).ConfigureAwaitSafe();
            }
            catch (Exception e)
            {
                // The time covers the wait up to the failure, so cancelled and failed requests are
                // timed too; throw keeps the original exception and stack trace.
                _logger.TrackTimeForException(timer.ElapsedMilliseconds, request, e);
                throw;
            }

            // This call is outside the try, so an exception from TrackTimeForResponse is not
            // reported as a request failure and reaches the caller directly.
            _logger.TrackTimeForResponse(timer.ElapsedMilliseconds, response);
            return response;
        }

        public void Dispose()
        {
            _service?.Dispose();
        }
    }
}
