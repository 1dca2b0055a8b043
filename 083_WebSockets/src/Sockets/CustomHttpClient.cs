/*
 * Opens a connection through the socket factory, writes the request as ASCII, then parses the
 * status line and header block into an HttpResponse that takes over the still-open socket so the
 * caller can keep reading from it. Until that handoff the method owns the socket and disposes it
 * on any failure, and socket errors become CustomHttpClientException with context added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSockets.Sockets
{
    /// <summary>
    /// Sends one GET request on a new connection and reads the response's status line and headers,
    /// leaving the connection open in the returned response.
    /// </summary>
    public sealed class CustomHttpClient : ICustomHttpClient
    {
        /// <summary>
        /// Every byte read counts toward the limit, CR and LF included, so the 65537th header byte
        /// ends the read.
        /// </summary>
        private const int MaxHeaderBytes = 64 * 1024;

        private readonly ISocketFactory _socketFactory;

        public CustomHttpClient(ISocketFactory socketFactory)
        {
            _socketFactory = socketFactory;
        }

        public async Task<HttpResponse> GetResponseAsync(HttpGetRequest request, IReadOnlyList<SocketProtection> protections, CancellationToken cancellationToken)
        {
            ISocket socket;
            try
            {
                socket = await _socketFactory.ConnectAsync(request.Uri, protections, cancellationToken);
            }
            catch (CustomSocketException ex)
            {
                throw new CustomHttpClientException("Can't connect to " + request.Uri.Host + ":" + request.Uri.Port + ": " + ex.Message, ex);
            }

            try
            {
                var requestBytes = Encoding.ASCII.GetBytes(request.ToString());
                await socket.Stream.WriteAsync(requestBytes, 0, requestBytes.Length, cancellationToken);
                var lines = await ReadHeaderBlockAsync(socket.Stream, cancellationToken);
                // The split stops at three parts so a reason phrase keeps its spaces: "HTTP/1.1
                // 101 Switching Protocols" gives "HTTP/1.1", "101" and "Switching Protocols".
                var statusParts = lines[0].Split(new[] {' '}, 3);
                if (statusParts.Length < 2 || !statusParts[0].StartsWith("HTTP/") || !int.TryParse(statusParts[1], out var statusCode))
                    throw new CustomHttpClientException("Malformed status line: " + lines[0]);
                // Names match case-insensitively, and a repeated name keeps the last value seen.
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (var i = 1; i < lines.Count; i++)
                {
                    // The first colon splits the line, so "Host: a:80" gives the value "a:80"; a
                    // colon at index 0, or none at all, rejects the line.
                    var colon = lines[i].IndexOf(':');
                    if (colon <= 0)
                        throw new CustomHttpClientException("Malformed header line: " + lines[i]);
                    headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
                return new HttpResponse(socket, statusCode, statusParts.Length > 2 ? statusParts[2] : string.Empty, headers);
            }
            catch (CustomSocketException ex)
            {
                socket.Dispose();
                throw new CustomHttpClientException("Connection failed during request: " + ex.Message, ex);
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Reads byte by byte up to the empty line, so nothing after the headers is consumed.
        /// </summary>
        internal static async Task<List<string>> ReadHeaderBlockAsync(Stream stream, CancellationToken cancellationToken)
        {
            var lines = new List<string>();
            var line = new StringBuilder();
            var one = new byte[1];
            var total = 0;
            while (true)
            {
                if (await stream.ReadAsync(one, 0, 1, cancellationToken) == 0)
                    throw new CustomHttpClientException("Connection closed before the response headers ended");
                if (++total > MaxHeaderBytes)
                    throw new CustomHttpClientException("Response headers are too long");
                // Each byte is cast straight to a char, CR is dropped wherever it appears, and
                // only LF ends a line.
                if (one[0] != '\n')
                {
                    if (one[0] != '\r')
                        line.Append((char) one[0]);
                    continue;
                }
                // An empty line ends the block; an empty line before any other line means there
                // was no status line.
                if (line.Length == 0)
                {
                    if (lines.Count == 0)
                        throw new CustomHttpClientException("Empty response");
                    return lines;
                }
                lines.Add(line.ToString());
                line.Clear();
            }
        }
    }
}
