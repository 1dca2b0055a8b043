/*
 * Wraps one System.Net.HttpListenerContext. The constructor copies the incoming request into an
 * HttpRequest: the URL path and HTTP method, the query string and headers as dictionaries, and the
 * body stream and length. The caller fills the empty HttpResponse and then calls Flush, which
 * copies headers, status and payload to the real response and closes it.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using HttpListener.Contract.Context;
using HttpListener.Contract.HttpCommands;

namespace HttpListener
{
    internal class HttpContext : IHttpContext
    {
        private readonly System.Net.HttpListenerContext _context;

        public HttpContext(System.Net.HttpListenerContext context)
        {
            _context = context;
            // Only the absolute path is kept, so for "/items?id=3" the command gets "/items".
            var request = _context.Request.Url.AbsolutePath;
                
            Request = new HttpRequest(
                new HttpCommand(request, _context.Request.HttpMethod),
                ToDictionary(_context.Request.QueryString),
                ToDictionary(_context.Request.Headers),
                _context.Request.InputStream,
                _context.Request.ContentLength64);
            Response = new HttpResponse();
        }

        public HttpRequest Request { get; }
        public HttpResponse Response { get; }
        
        public void Flush()
        {
            SendResponse(Response);
        }

        private void SendResponse(HttpResponse response)
        {
            ApplyHeaders(_context.Response, response.Headers);
            _context.Response.StatusCode = response.RestCode;
            // The length is set before the payload is written, because headers go out with the
            // first write to OutputStream.
            _context.Response.ContentLength64 = response.Payload.Length;

            FlushResponse(response.Payload);
        }

        private void FlushResponse(byte[] buffer)
        {
            _context.Response.OutputStream.Write(buffer, 0, buffer.Length);
            // Closing sends the response and ends this exchange.
            _context.Response.Close();
        }

        private void ApplyHeaders(System.Net.HttpListenerResponse response, IDictionary<string, string> headers)
        {
            foreach (var header in headers)
            {
                response.Headers.Add(header.Key, header.Value);
            }
        }

        private IReadOnlyDictionary<string, string> ToDictionary(NameValueCollection collection)
        {
            var result = new Dictionary<string, string>(collection.Count);
            foreach (var key in collection.AllKeys)
            {
                // A query such as "?flag" gives a null key in NameValueCollection, and
                // Dictionary.Add throws on a null key.
                if (key == null)
                {
                    continue;
                }

                // A repeated key yields its values joined by commas, for example "a,b".
                result.Add(key, collection[key]);
            }

            return result;
        }
    }
}
