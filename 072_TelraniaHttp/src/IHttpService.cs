using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Response;
using Telrania.Http.Request;

namespace Telrania.Http
{
    /// <summary>
    /// The common interface for decorating <see cref="IHttpService"/>.
    /// </summary>
    public interface IHttpService : IDisposable
    {
        /// <summary>
        /// Sends HTTP request.
        /// </summary>
        /// <param name="request">Request to be sent.</param>
        /// <param name="cancellationToken">Cancellation token to cancel operation.</param>
        /// <returns>Task of <see cref="HttpResponseWithStringContent"/>.</returns>
        /// 
        /// <exception cref="ArgumentNullException">Request is null exception.</exception>
        /// <exception cref="InvalidOperationException">No registration for <see cref="IHttpService"/> is found.</exception>
        /// <exception cref="ObjectDisposedException">The current instance has already been disposed.</exception>
        Task<HttpResponseWithStringContent> GetStringResponseAsync(HttpRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// Sends HTTP request.
        /// </summary>
        /// <param name="request">Request to be sent.</param>
        /// <param name="cancellationToken">Cancellation token to cancel operation.</param>
        /// <returns>Task of <see cref="HttpContentResponse"/>.</returns>
        /// 
        /// <exception cref="ArgumentNullException">Request is null exception.</exception>
        /// <exception cref="InvalidOperationException">No registration for <see cref="IHttpService"/> is found.</exception>
        /// <exception cref="ObjectDisposedException">The current instance has already been disposed.</exception>
        Task<HttpContentResponse> SendRequestAsync(HttpRequest request, CancellationToken cancellationToken);
    }
}
