using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming
{
    /// <summary>
    /// The application's failures that a platform reports.
    /// </summary>
    public enum ApplicationErrorsEventType
    {
        AndroidOpenRate
    }

    /// <summary>
    /// Writes an application's failure (its type, message and error) to the event stream.
    /// </summary>
    public abstract class ApplicationErrorsEventStreamBase
    {
        private readonly IEventStream _eventStream;

        protected ApplicationErrorsEventStreamBase(IEventStream eventStream)
        {
            _eventStream = eventStream;
        }

        protected void ApplicationErrorsTracking(string type, string error, object ex)
        {
            _eventStream.Write(new ApplicationErrorEvent(type, error, ex?.ToString()));
        }

        private sealed class ApplicationErrorEvent : ESEventBase
        {
            public readonly string type;
            public readonly string error;
            public readonly string exception;

            public ApplicationErrorEvent(string type, string error, string exception)
                : base("application_error")
            {
                this.type = type;
                this.error = error;
                this.exception = exception;
            }
        }
    }
}
