using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Nucleus.Workaround
{
    public class HttpClientCancellationChecker : IDisposable
    {
        private readonly HttpClient _httpClient;

        public HttpClientCancellationChecker(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var httpClientTask = _httpClient.SendAsync(request, cancellationToken);
            // do not rely on cancellation token of client.SendAsync! 
            // use manual cancellation due to some current issues with club.SendAsync "swallowing" cancellation: https://github.com/dotnet/corefx/issues/23078

            var delayTask = Task.Delay(-1, cancellationToken);
            // A delay of -1 never ends on its own, so it finishes first only when the token is
            // cancelled; the send task is then left running and never awaited.
            if (await Task.WhenAny(httpClientTask, delayTask) != httpClientTask)
                throw new System.OperationCanceledException("Send async has been cancelled");
            try
            {
                return await httpClientTask;
            }
            catch (System.ObjectDisposedException)
            {
                // To prevent crashes if HttpClient will store initial CancellationToken in some inner async task
                // use this "catch" clause to always treat it as cancelled request
                throw new HttpRequestException("ObjectDisposedException has been thrown on SendAsync. Consider http request as failed");
            }
        }

        public void Dispose()
        {
            // This disposes the client passed to the constructor, so this object owns it and
            // callers must not use it afterwards.
            _httpClient.Dispose();
        }
    }
}
