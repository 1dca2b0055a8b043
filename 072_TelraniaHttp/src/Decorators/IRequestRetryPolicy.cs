using System;
using Telrania.Http.Response;

namespace Telrania.Http.Decorators
{
    /// <summary>
    /// Decides whether RetryHttpServiceDecorator makes another attempt and how long it waits first.
    /// attemptIndex is 0 for the first attempt.
    /// </summary>
    public interface IRequestRetryPolicy
    {
        /// <summary>
        /// Whether the request needs to be retried after a certain response.
        /// It may be "externalError" or some other specific cases.
        /// </summary>
        /// <param name="response">Response that should be checked to see if request processing should be retried or not.</param>
        /// <param name="attemptIndex">Attempt count for the request.</param>
        /// <returns>True if the method should be executed again, false otherwise.</returns>
        bool ShouldRetryOnResponse(HttpResponse response, int attemptIndex);

        /// <summary>
        /// Whether the request needs to be retried after a certain exception. 
        /// Since the request can fail because in a timeout or can throw an exception internally, timeout exception type should be used 
        /// here to decide whether the request needs to be retried or not.
        /// </summary>
        /// <param name="exception">Exception that have been thrown by <see cref="IHttpService.GetStringResponseAsync"/> or <see cref="IHttpService.SendRequestAsync"/>.</param>
        /// <param name="attemptIndex">Attempt count for the request.</param>
        /// <returns>True if the method should be executed again, false otherwise.</returns>
        bool ShouldRetryOnException(Exception exception, int attemptIndex);

        /// <summary>
        /// Calculates the delay before the next request should be sent. 
        /// </summary>
        /// <param name="attemptIndex">Attempt count for the request.</param>
        /// <returns>Delay value in milliseconds.</returns>
        int GetNextRetryDelayMs(int attemptIndex);
    }
}
