/*
 * Contract for sending an HttpRequest and getting the body back as a string, byte array or stream,
 * wrapped in HttpResponse. Each call takes an optional cancellation token and an optional callback
 * that can configure the HttpClient.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace Core.Http
{
    public interface IHttpService
    {
        Task<HttpResponse<string>> GetStringResponse(HttpRequest request, CancellationToken token = default(CancellationToken), Action<HttpClient> configureClient = null);

        Task<HttpResponse<byte[]>> GetByteArrayResponse(HttpRequest request, CancellationToken token = default(CancellationToken), Action<HttpClient> configureClient = null);

        Task<HttpResponse<Stream>> GetStreamResponse(HttpRequest request, CancellationToken token = default(CancellationToken), Action<HttpClient> configureClient = null);
    }
}
