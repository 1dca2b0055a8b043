/*
 * Holds a parsed response's status, headers and connection. The headers are copied into a
 * case-insensitive dictionary so lookups match any casing, and disposing the response disposes the
 * socket.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WebSockets.Sockets;

namespace WebSockets
{
    /// <summary>
    /// The status line and headers of an HTTP response, and the socket it came on, which stays
    /// open for the protocol that follows.
    /// </summary>
    public class HttpResponse : IDisposable
    {
        public HttpResponse(ISocket socket, int statusCode, string reasonPhrase, IDictionary<string, string> headers)
        {
            Socket = socket;
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
            // Because the headers are copied, later changes to the caller's dictionary don't show
            // here; a null dictionary makes the constructor throw.
            Headers = new Dictionary<string, string>(headers, StringComparer.OrdinalIgnoreCase);
        }

        public ISocket Socket { get; }
        public int StatusCode { get; }
        public string ReasonPhrase { get; }
        public IReadOnlyDictionary<string, string> Headers { get; }

        public string GetHeader(string name)
        {
            // Returns null for an absent header, so callers test for null instead of catching an
            // exception.
            return Headers.TryGetValue(name, out var value) ? value : null;
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            text.Append("HTTP/1.1 ").Append(StatusCode).Append(' ').Append(ReasonPhrase).Append("\r\n");
            foreach (var header in Headers)
                text.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            return text.ToString();
        }

        public void Dispose()
        {
            Socket?.Dispose();
        }
    }
}
