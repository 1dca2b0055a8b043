/*
 * Sends requests through one shared HttpMessageHandler by creating a fresh HttpClient per request.
 * Each client is set up with the builder-supplied action and an optional per-request timeout, and
 * the library request is translated into an HttpRequestMessage. The response is returned once
 * headers arrive, wrapped with a copy of its headers. Failures inside the send step become
 * NoResponseException unless the caller's token caused them. The handler outlives every client and
 * is released only when the service is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Exceptions;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Melretix.Threading.Tasks;

namespace Telrania.Http
{
    internal class MessageHandlerBasedHttpService : HttpService
    {
        private readonly HttpMessageHandler _handler;
        private readonly Action<HttpClient> _configureClientAction;

        internal MessageHandlerBasedHttpService(HttpMessageHandler handler, Action<HttpClient> configureClientAction)
        {
            _handler = handler;
            _configureClientAction = configureClientAction;
        }

        protected override async Task<HttpContentResponse> SendRequestInternalAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            // The client and message are created outside the try, so a bad URL or an unsupported
            // method surfaces as its own exception instead of a NoResponseException.
            using (var client = CreateClient(request))
            using (var requestMessage = CreateRequestMessage(request))
            {
                try
                {
                    // ResponseHeadersRead makes SendAsync return once headers arrive. The response
                    // message is handed to the returned object rather than disposed here, so the
                    // body can be read later.
                    var response = await client.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwaitSafe(false);
                    IDictionary<string, ICollection<string>> headers;
                    try
                    {
                        headers = CopyHeaders(response);
                    }
                    catch
                    {
                        // If header copying fails, nothing else owns the response yet, so it is
                        // disposed before rethrowing.
                        response.Dispose();
                        throw;
                    }

                    return new MessageHandlerContentResponse(response, request, headers);
                }
                catch (OperationCanceledException e)
                {
                    // An OperationCanceledException while the caller's token is not cancelled is
                    // treated as the client's timeout firing.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw;
                    }

                    throw new NoResponseException("Http response timeout.", e);
                }
                catch (NoResponseException)
                {
                    // Lets the NoResponseException from CopyHeaders pass through unwrapped.
                    throw;
                }
                catch (Exception e)
                {
                    throw new NoResponseException("Failed to send http request.", e);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            _handler.Dispose();
        }

        private HttpClient CreateClient(HttpRequest request)
        {
            // Passing false means disposing this client does not dispose the shared handler, which
            // stays usable for later requests.
            var client = new HttpClient(_handler, false);
            _configureClientAction(client);

            // A zero request timeout means none was set, so the timeout from the configure action
            // is kept.
            if (request.Timeout != default(TimeSpan))
            {
                client.Timeout = request.Timeout;
            }

            return client;
        }

        private HttpRequestMessage CreateRequestMessage(HttpRequest request)
        {
            var requestMessage = new HttpRequestMessage
            {
                RequestUri = new Uri(request.Url),
                Method = GetHttpMethod(request.HttpMethod),
                Content = CreateRequestContent(request.Content)
            };

            // in .net standard we can have content encoding header added to request headers
            var contentEncodingHeader = request.Headers.FirstOrDefault(k => k.Key.ToLowerInvariant() == "content-encoding");
            // The lookup is case-insensitive. When the header is present with values, only its
            // first value goes onto the content headers, and the header is skipped in the loop
            // below because request headers do not accept content headers.
            var skipContentEncoding = false;
            if (contentEncodingHeader.Value != null && contentEncodingHeader.Value.Any())
            {
                requestMessage.Content.Headers.ContentEncoding.Add(contentEncodingHeader.Value.First());
                skipContentEncoding = true;
            }

            foreach (var header in request.Headers)
            {
                if (skipContentEncoding && header.Key == contentEncodingHeader.Key)
                {
                    continue;
                }

                requestMessage.Headers.Add(header.Key, header.Value);
            }
            
            return requestMessage;
        }

        private System.Net.Http.HttpMethod GetHttpMethod(Request.HttpMethod httpMethod)
        {
            switch (httpMethod)
            {
                case Request.HttpMethod.Delete:
                    return System.Net.Http.HttpMethod.Delete;
                case Request.HttpMethod.Get:
                    return System.Net.Http.HttpMethod.Get;
                case Request.HttpMethod.Post:
                    return System.Net.Http.HttpMethod.Post;
                case Request.HttpMethod.Put:
                    return System.Net.Http.HttpMethod.Put;
                case Request.HttpMethod.Patch:
                    // PATCH is built from its method name.
                    return new System.Net.Http.HttpMethod("PATCH");
                case Request.HttpMethod.Options:
                    return System.Net.Http.HttpMethod.Options;
                default:
                    throw new ArgumentException($"Http method {httpMethod} not supported.");
            }
        }

        private static HttpContent CreateRequestContent(RequestContent requestContent)
        {
            if (requestContent == null)
            {
                return null;
            }

            // The raw bytes become the body, and the media type and charset become its
            // Content-Type.
            var content = new ByteArrayContent(requestContent.Content);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(requestContent.MediaType) { CharSet = requestContent.Charset };
            if (requestContent.UseContentMd5Header)
            {
                content.Headers.ContentMD5 = requestContent.ComputeContentMd5HashInBytes();
            }

            return content;
        }

        private static IDictionary<string, ICollection<string>> CopyHeaders(HttpResponseMessage message)
        {
            var result = new Dictionary<string, ICollection<string>>();
            foreach (var header in message.Headers)
            {
                // Content headers are copied after message headers, so a name present in both
                // keeps the content value; keys are matched case-sensitively.
                result[header.Key] = header.Value.ToList();
            }

            if (message.Content != null)
            {
                foreach (var header in message.Content.Headers)
                {
                    result[header.Key] = header.Value.ToList();
                }
            }

            // An empty header set is taken as a broken response. This exception passes through the
            // catch above after the response is disposed.
            if (!result.Any())
            {
                throw new NoResponseException("Incomplete and invalid response (Possibly due to connection interruption).", null);
            }

            return result;
        }
    }
}
