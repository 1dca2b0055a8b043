/*
 * Create wraps the given inner handler in a new private delegating handler. Its SendAsync asks for
 * gzip or deflate when the request names no encoding, then swaps a compressed response body for a
 * stream that inflates it as it is read. Responses with no content, no Content-Encoding or another
 * coding pass through unchanged.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Http
{
    /// <summary>
    /// Wraps a handler so that it asks for gzip or deflate responses and hands them on inflated,
    /// for handlers that do not decompress on their own.
    /// </summary>
    public class DecompressingDelegatingHandlerFactory : IDelegatingHandlerFactory
    {
        public DelegatingHandler Create(HttpMessageHandler innerHandler)
        {
            return new DecompressingHandler { InnerHandler = innerHandler };
        }

        private sealed class DecompressingHandler : DelegatingHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // A caller that set its own Accept-Encoding keeps it.
                if (request.Headers.AcceptEncoding.Count == 0)
                {
                    request.Headers.AcceptEncoding.ParseAdd("gzip");
                    request.Headers.AcceptEncoding.ParseAdd("deflate");
                }

                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                var content = response.Content;
                // The last listed coding was applied last, so it is undone first; null when there
                // is no content or no Content-Encoding.
                var encoding = content?.Headers.ContentEncoding.LastOrDefault();
                if (encoding == null)
                {
                    return response;
                }

                Stream compressed = await content.ReadAsStreamAsync().ConfigureAwait(false);
                Stream inflated;
                switch (encoding.ToLowerInvariant())
                {
                    case "gzip":
                        inflated = new GZipStream(compressed, CompressionMode.Decompress);
                        break;
                    case "deflate":
                        // HTTP deflate bodies are zlib-wrapped, so ZLibStream reads them.
                        inflated = new ZLibStream(compressed, CompressionMode.Decompress);
                        break;
                    default:
                        return response;
                }

                var decompressed = new StreamContent(inflated);
                // The new body is neither encoded nor of the compressed length, so those two
                // headers are dropped; the rest, such as Content-Type, carry over.
                foreach (var header in content.Headers.Where(h => h.Key != "Content-Encoding" && h.Key != "Content-Length"))
                {
                    decompressed.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                response.Content = decompressed;
                return response;
            }
        }
    }
}
