/*
 * Defines the common request path for HTTP services. SendRequestAsync checks the request, the
 * disposal state and cancellation, then hands off to the subclass's SendRequestInternalAsync.
 * GetStringResponseAsync builds on it by reading the whole body into a string. Subclasses supply
 * the transport and the cleanup through the two abstract members, and Dispose stops that cleanup
 * from running twice.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Exceptions;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Melretix.Threading.Tasks;

namespace Telrania.Http
{
    /// <summary>
    /// Http Service.
    /// </summary>
    public abstract class HttpService
        : IHttpService, IDisposable
    {
        /// <summary>
        /// Set only after Dispose(bool) returns, so a subclass cleanup that throws leaves the
        /// instance not marked disposed.
        /// </summary>
        protected bool Disposed;

        /// <inheritdoc />
        public async Task<HttpResponseWithStringContent> GetStringResponseAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            using (var response = await SendRequestAsync(request, cancellationToken).ConfigureAwaitSafe(false))
            {
                // When the response reports no content, the result carries an empty string rather
                // than null.
                var content = string.Empty;
                if (response.HasContent)
                {
                    // Cancellation is checked only before the read; the read itself receives no
                    // token.
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        content = await response.ReadContentAsStringAsync().ConfigureAwaitSafe(false);
                    }
                    catch (ResponseContentReadException e)
                    {
                        throw new NoResponseException("Failed to get response content.", e);
                    }
                }
                
                return new HttpResponseWithStringContent(response.StatusCode, request, response.Headers, content);
            }
        }

        /// <inheritdoc />
        public Task<HttpContentResponse> SendRequestAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            // Because this method is not async, these checks throw directly to the caller instead
            // of through the returned task.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (Disposed)
            {
                throw new ObjectDisposedException("The current instance has already been disposed.");
            }

            cancellationToken.ThrowIfCancellationRequested();
            return SendRequestInternalAsync(request, cancellationToken);
        }

        protected abstract Task<HttpContentResponse> SendRequestInternalAsync(HttpRequest request, CancellationToken cancellationToken);

        public void Dispose()
        {
            if (Disposed)
            {
                return;
            }

            Dispose(true);
            Disposed = true;
        }

        protected abstract void Dispose(bool disposing);
    }
}
