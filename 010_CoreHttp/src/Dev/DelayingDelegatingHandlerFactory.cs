/*
 * Builds the handler that wraps an inner handler: when Delay is set, one that slows each response
 * in proportion to how long it took, otherwise a pass-through.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Http.Dev
{
    public class DelayingDelegatingHandlerFactory : IDelegatingHandlerFactory
    {
        public bool Delay;

        public DelegatingHandler Create(HttpMessageHandler innerHandler)
        {
            if (Delay)
                return new HttpClientHandlerWithDelay(innerHandler);
            else
                return new NullDelegatingHandler(innerHandler);
        }

        private class HttpClientHandlerWithDelay : DelegatingHandler
        {
            private readonly int _slowDownTimes;

            public HttpClientHandlerWithDelay(HttpMessageHandler innerHandler, int slowDownTimes = 5)
                : base(innerHandler)
            {
                _slowDownTimes = slowDownTimes;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var sw = Stopwatch.StartNew();
                var response = await base.SendAsync(request, cancellationToken);
                sw.Stop();
                // Waits _slowDownTimes times the measured send time, so with the default 5 a 200
                // ms response comes back after about 1200 ms; cancelling the token ends the wait
                // with an exception.
                await Task.Delay((int)sw.ElapsedMilliseconds * _slowDownTimes, cancellationToken);
                return response;
            }
        }
    }
}
