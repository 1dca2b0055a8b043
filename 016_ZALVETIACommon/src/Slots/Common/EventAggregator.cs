using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Slots.Common
{
    /// <summary>
    /// Keeps its listeners by the message types they handle and hands each message to every
    /// listener of its type, in the order they were added. A listener may add or remove listeners
    /// while it handles a message.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly object _sync = new object();
        private readonly List<object> _listeners = new List<object>();

        public void AddListener(object listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }
            lock (_sync)
            {
                if (!_listeners.Contains(listener))
                {
                    _listeners.Add(listener);
                }
            }
        }

        public void RemoveListener(object listener)
        {
            lock (_sync)
            {
                _listeners.Remove(listener);
            }
        }

        public void SendMessage<T>(T message)
        {
            List<IListener<T>> listeners;
            lock (_sync)
            {
                listeners = _listeners.OfType<IListener<T>>().ToList();
            }
            foreach (IListener<T> listener in listeners)
            {
                listener.Handle(message);
            }
        }

        public void SendMessage<T>() where T : new()
        {
            SendMessage(new T());
        }

        public Task SendMessageAsync<T>(T message)
        {
            return Task.Run(() => SendMessage(message));
        }

        public Task SendMessageAsync<T>() where T : new()
        {
            return SendMessageAsync(new T());
        }
    }
}
