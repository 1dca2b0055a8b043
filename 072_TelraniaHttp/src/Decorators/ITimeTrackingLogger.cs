using System;
using Telrania.Http.Request;
using Telrania.Http.Response;

namespace Telrania.Http.Decorators
{
    /// <summary>
    /// Receives timings from TimeTrackingDecorator. Exactly one method is called for each call that
    /// is tracked.
    /// </summary>
    public interface ITimeTrackingLogger
    {
        /// <summary>
        /// Called after the request gets completed without an exception.
        /// </summary>
        /// <param name="responseTimeMs">Request execution time.</param>
        /// <param name="response">Response which was received after executing the request.</param>
        void TrackTimeForResponse(long responseTimeMs, HttpResponse response);

        /// <summary>
        /// Called after a request is completed with an exception.
        /// </summary>
        /// <param name="responseTimeMs">Request execution time.</param>
        /// <param name="request">Initial request.</param>
        /// <param name="e">Exception that was thrown during the execution of <see cref="HttpRequest"/>.</param>
        void TrackTimeForException(long responseTimeMs, HttpRequest request, Exception e);
    }
}
