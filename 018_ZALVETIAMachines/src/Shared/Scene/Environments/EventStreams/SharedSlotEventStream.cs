using System;
using EventStreaming;
using Slots.Common.Analytics.EventStreaming;

namespace ZALVETIA.Machines.Shared.Scene.Environments.EventStreams
{
    /// <summary>
    /// The slot's one event stream that its feature flows write their failures to (as the application's errors
    /// stream does: an application_error event); a host with no event stream registered gets none written.
    /// </summary>
    public class SharedSlotEventStream
    {
        private readonly IEventStream _eventStream;

        public SharedSlotEventStream(IEventStream eventStream = null)
        {
            _eventStream = eventStream;
        }

        public void TrackError(string operation, Exception exception)
        {
            _eventStream?.Write(new SlotErrorEvent(operation, exception?.Message, exception?.ToString()));
        }

        private sealed class SlotErrorEvent : ESEventBase
        {
            public readonly string type = "slot";
            public readonly string error;
            public readonly string exception;

            public SlotErrorEvent(string operation, string message, string exception)
                : base("application_error")
            {
                error = $"{operation}: {message}";
                this.exception = exception;
            }
        }
    }
}
