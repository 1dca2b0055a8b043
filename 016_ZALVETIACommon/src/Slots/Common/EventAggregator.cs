using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Slots.Common
{
    /// <summary>
    /// Keeps its listeners by the message types they handle and hands each message to every
    /// listener of its type (of the type it is, where it is sent as a base type or as object), in the
    /// order they were added. A listener may add or remove listeners while it handles a message.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly object _sync = new object();
        private readonly List<object> _listeners = new List<object>();
        private Task _sent = Task.CompletedTask;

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
            if (message != null && message.GetType() != typeof(T))
            {
                // Sent as a base type (or as object): handed to the listeners of what it is.
                SendAs(message.GetType(), message);
                return;
            }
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

        private void SendAs(Type type, object message)
        {
            Type listenerType = typeof(IListener<>).MakeGenericType(type);
            MethodInfo handle = listenerType.GetMethod(nameof(IListener<object>.Handle));
            List<object> listeners;
            lock (_sync)
            {
                listeners = _listeners.Where(listenerType.IsInstanceOfType).ToList();
            }
            foreach (object listener in listeners)
            {
                try
                {
                    handle.Invoke(listener, new[] { message });
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        public void SendMessage<T>() where T : new()
        {
            SendMessage(new T());
        }

        /// <summary>
        /// Hands the message on: sent from the game thread (a thread with a synchronization context, whose frames go through
        /// what the listeners change: a popup put on the game, the footer's win), there at once, as the auto spins' panel's
        /// press reads its Handled right after sending it; from a thread with none, on the pool, after the messages sent
        /// before it (the listeners hear them in the order they were sent).
        /// </summary>
        public Task SendMessageAsync<T>(T message)
        {
            if (SynchronizationContext.Current != null)
            {
                try
                {
                    SendMessage(message);
                    return Task.CompletedTask;
                }
                catch (Exception e)
                {
                    return Task.FromException(e);
                }
            }
            lock (_sync)
            {
                return _sent = _sent.ContinueWith(_ => SendMessage(message), TaskScheduler.Default);
            }
        }

        public Task SendMessageAsync<T>() where T : new()
        {
            return SendMessageAsync(new T());
        }
    }
}
