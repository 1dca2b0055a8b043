using System;
using System.Collections.Generic;
using System.Threading;

namespace Core.Events
{
    /// <summary>
    /// An event that its subscribers hear each time it is raised, until their subscription is
    /// cancelled or the source disposed.
    /// </summary>
    public class EventSource<T> : IDisposable
    {
        private readonly List<Action<T>> _handlers = new List<Action<T>>();

        protected readonly object Sync = new object();

        public virtual void Raise(T value)
        {
            Action<T>[] handlers;
            lock (Sync)
            {
                handlers = _handlers.ToArray();
            }

            foreach (var handler in handlers)
            {
                handler(value);
            }
        }

        public virtual void SubscribeWithCancellation(Action<T> handler, CancellationToken cancellationToken)
        {
            lock (Sync)
            {
                _handlers.Add(handler);
            }

            cancellationToken.Register(() =>
            {
                lock (Sync)
                {
                    _handlers.Remove(handler);
                }
            });
        }

        public void Subscribe(Action<T> handler)
        {
            lock (Sync)
            {
                _handlers.Add(handler);
            }
        }

        public void Unsubscribe(Action<T> handler)
        {
            lock (Sync)
            {
                _handlers.Remove(handler);
            }
        }

        public virtual void Dispose()
        {
            lock (Sync)
            {
                _handlers.Clear();
            }
        }
    }
}
