/*
 * Wraps another IHttpService and reports each call's timing as an event through MetronomeManager.
 * Both public send methods pass the inner service's matching method into Execute. Execute records
 * the UTC start time and starts a stopwatch, then awaits the inner call. It publishes HttpCallV2
 * with the status code on success, or HttpCallFailedV2 with the exception on failure. The wrapped
 * service's result or exception reaches the caller unchanged, and disposal is forwarded to the
 * wrapped service.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Metronome.Events;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Melretix.Metronome.Abstractions;
using Melretix.Threading.Tasks;

namespace Telrania.Http.Decorators
{
    internal class MetronomeDecorator : IHttpService, IDisposable
    {
        private readonly IHttpService _service;

        public MetronomeDecorator(IHttpService service)
        {
            _service = service;
        }

        public Task<HttpResponseWithStringContent> GetStringResponseAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            return Execute(_service.GetStringResponseAsync, request, cancellationToken);
        }

        public Task<HttpContentResponse> SendRequestAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            return Execute(_service.SendRequestAsync, request, cancellationToken);
        }

        private async Task<T> Execute<T>(Func<HttpRequest, CancellationToken, Task<T>> sendAsync, HttpRequest request, CancellationToken cancellationToken)
            where T : HttpResponse
        {
            // The wall-clock time is only the start stamp stored in the event, while the stopwatch
            // supplies the latency, so clock adjustments during the call do not change the
            // measured milliseconds.
            var startTime = DateTime.UtcNow;
            var timer = Stopwatch.StartNew();
            T response;
            try
            {
                response = await sendAsync(request, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (Exception exception)
            {
                // The failure event carries the time elapsed until the exception surfaced, and the
                // bare throw below keeps the original stack trace.
                var failedEvent = new HttpCallFailedV2(request.Url, startTime, timer.ElapsedMilliseconds, exception);
                MetronomeManager.Publish(failedEvent);
                throw;
            }

            var metronomeEvent = new HttpCallV2(request.Url, startTime, timer.ElapsedMilliseconds, response.StatusCode);
            MetronomeManager.Publish(metronomeEvent);
            return response;
        }

        public void Dispose()
        {
            _service?.Dispose();
        }
    }
}
