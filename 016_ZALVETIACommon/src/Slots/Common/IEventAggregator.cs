using System.Threading.Tasks;

namespace Slots.Common
{
    /// <summary>
    /// Delivers messages to the listeners registered for their type (IListener&lt;T&gt;).
    /// </summary>
    public interface IEventAggregator : IEventPublisher, IEventSubscriptionManager
    {
    }

    /// <summary>
    /// The listening half of an event aggregator: registers and removes the listeners of its messages.
    /// </summary>
    public interface IEventSubscriptionManager
    {
        void AddListener(object listener);

        void RemoveListener(object listener);
    }

    /// <summary>
    /// The sending half of an event aggregator: what a part that only sends messages is handed.
    /// </summary>
    public interface IEventPublisher
    {
        void SendMessage<T>(T message);

        void SendMessage<T>() where T : new();

        Task SendMessageAsync<T>(T message);

        Task SendMessageAsync<T>() where T : new();
    }

    /// <summary>
    /// Receives the messages of type T that an event aggregator sends.
    /// </summary>
    public interface IListener<in T>
    {
        void Handle(T message);
    }
}
