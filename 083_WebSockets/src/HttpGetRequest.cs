/*
 * Renders a GET request line, a Host header and the caller's headers as CRLF-separated text,
 * ending with the blank line that closes an HTTP header block.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace WebSockets
{
    /// <summary>
    /// An HTTP/1.1 GET request as it is written on the wire.
    /// </summary>
    public class HttpGetRequest
    {
        public HttpGetRequest(Uri uri)
        {
            Uri = uri ?? throw new ArgumentNullException(nameof(uri));
        }

        public Uri Uri { get; }

        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public override string ToString()
        {
            var text = new StringBuilder();
            text.Append("GET ").Append(Uri.PathAndQuery).Append(" HTTP/1.1\r\n");
            text.Append("Host: ").Append(Uri.IsDefaultPort ? Uri.Host : Uri.Host + ":" + Uri.Port).Append("\r\n");
            foreach (var header in Headers)
                text.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            return text.Append("\r\n").ToString();
        }
    }
}
