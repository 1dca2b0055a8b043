/*
 * Sends a library HttpRequest through OkHttp and returns the response still open.
 * SendRequestInternalAsync converts the request with CreateRequest and CreateBody, picks the
 * configured client or a derived client with its own timeout, and runs the call. It wraps the
 * OkHttp response and a copied header dictionary in an OkHttpContentResponse without reading the
 * body. The service disposes the client given to its constructor when it is disposed itself.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Java.Lang;
using Java.Util.Concurrent;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Square.OkHttp3;
using HttpMethod = Telrania.Http.Request.HttpMethod;

namespace Telrania.Http.Android
{
    using Request = Square.OkHttp3.Request;
    using Response = Square.OkHttp3.Response;

    public class AndroidHttpService : HttpService
    {
        private readonly OkHttpClient _client;

        public AndroidHttpService(OkHttpClient client)
        {
            _client = client;
        }

        protected override async Task<HttpContentResponse> SendRequestInternalAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            var httpRequest = CreateRequest(request);

            // A request with its own Timeout gets a derived client, so that timeout replaces the
            // configured client's call timeout for this call only.
            var call = GetClientForRequest(request).NewCall(httpRequest);

            // Cancelling the token cancels the OkHttp call, which makes the awaited execution
            // fail. The registration is disposed once the response or an exception leaves the
            // block.
            using (cancellationToken.Register(() =>
                   {
                       call.Cancel();
                   }))
            {
                var response = await call.ExecuteAsync().ConfigureAwait(false);
                var headers = CopyHeaders(response);
                return new OkHttpContentResponse(response, request, headers);
            }
        }

        protected override void Dispose(bool disposing)
        {
            _client?.Dispose();
        }

        private OkHttpClient GetClientForRequest(HttpRequest httpRequest)
        {
            // The default TimeSpan is zero, so only a non-zero Timeout builds a new client. For
            // example, 2.5 seconds becomes a 2500 millisecond call timeout, and the int cast drops
            // fractions of a millisecond.
            return httpRequest.Timeout != default 
                ? _client.NewBuilder().CallTimeout((int)httpRequest.Timeout.TotalMilliseconds, TimeUnit.Milliseconds).Build() 
                : _client;
        }

        private Request CreateRequest(HttpRequest httpRequest)
        {
            var builder = new Request.Builder().Url(httpRequest.Url);
            // Each value is added as its own header line, so a key with two values is sent twice
            // instead of being joined.
            foreach (var header in httpRequest.Headers)
            {
                foreach (var value in header.Value)
                {
                    builder.AddHeader(header.Key, value);
                }
            }

            // A null Content makes this condition false, so the hash is computed only when a body
            // exists and asks for it.
            if (httpRequest.Content?.UseContentMd5Header ?? false)
            {
                builder.AddHeader("Content-MD5", httpRequest.Content.ComputeContentMd5HashInBase64String());
            }

            switch (httpRequest.HttpMethod)
            {
                case HttpMethod.Get:
                    builder = builder.Get();
                    break;
                case HttpMethod.Delete:
                    builder = builder.Delete();
                    break;
                case HttpMethod.Options:
                    builder = builder.Method("OPTIONS", null);
                    break;
                // OkHttp rejects a null body for POST, PUT and PATCH, so CreateBody returns an
                // empty body instead of null.
                case HttpMethod.Post:
                    builder = builder.Post(CreateBody(httpRequest.Content));
                    break;
                case HttpMethod.Put:
                    builder = builder.Put(CreateBody(httpRequest.Content));
                    break;
                case HttpMethod.Patch:
                    builder = builder.Patch(CreateBody(httpRequest.Content));
                    break;
            }
            return builder.Build();
        }

        private RequestBody CreateBody(RequestContent content)
        {
            if (content == null)
            {
                return RequestBody.Create(Array.Empty<byte>());
            }

            // For example, MediaType "application/json" with Charset "utf-8" is parsed as
            // "application/json;charset=utf-8".
            var contentTypeHeader = MediaType.Parse($"{content.MediaType};charset={content.Charset}");
            var body = RequestBody.Create(content.Content, contentTypeHeader);
            return body;
        }

        private static IDictionary<string, ICollection<string>> CopyHeaders(Response response)
        {
            // ToMultimap gives one entry per header name, holding all of that name's values in a
            // list.
            var headers = response.Headers().ToMultimap();
            var dic = new Dictionary<string, ICollection<string>>();
            foreach (var header in headers)
            {
                dic.Add(header.Key, (ICollection<string>)header.Value);
            }

            return dic;
        }
    }
}
