using System.Threading.Tasks;

namespace Slots.Common
{
    /// <summary>
    /// Delivers messages to the listeners registered for their type (IListener&lt;T&gt;).
    /// </summary>
    public interface IEventAggregator
    {
        void AddListener(object listener);

        void RemoveListener(object listener);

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
