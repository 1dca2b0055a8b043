using EventStreaming;

namespace Slots.Common.Analytics.EventStreaming
{
    /// <summary>
    /// Writes the game's analytics events to the event stream.
    /// </summary>
    public interface IEventStream
    {
        void Write(ESEventBase e);
    }

    /// <summary>
    /// The event stream over the event streaming service, which samples, batches and sends the events.
    /// </summary>
    public class EventStream : IEventStream
    {
        private readonly IEventStreaming _eventStreaming;

        public EventStream(IEventStreaming eventStreaming)
        {
            _eventStreaming = eventStreaming;
        }

        public void Write(ESEventBase e)
        {
            if (e != null)
            {
                _eventStreaming.SendEvent(e);
            }
        }
    }
}
