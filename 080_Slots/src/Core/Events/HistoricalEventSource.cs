using System;
using System.Collections.Generic;
using System.Threading;

namespace Core.Events
{
    /// <summary>
    /// An event source that keeps what it was raised with: a new subscriber hears the earlier
    /// values first (as an intent that came before the game listened).
    /// </summary>
    public class HistoricalEventSource<T> : EventSource<T>
    {
        private readonly List<T> _history = new List<T>();

        public override void Raise(T value)
        {
            lock (Sync)
            {
                _history.Add(value);
            }

            base.Raise(value);
        }

        public override void SubscribeWithCancellation(Action<T> handler, CancellationToken cancellationToken)
        {
            T[] history;
            lock (Sync)
            {
                history = _history.ToArray();
            }

            foreach (var value in history)
            {
                handler(value);
            }

            base.SubscribeWithCancellation(handler, cancellationToken);
        }

        /// <summary>
        /// The handler hears the earlier values first, then each new one.
        /// </summary>
        public void SubscribeWithReplay(Action<T> handler)
        {
            SubscribeWithCancellation(handler, CancellationToken.None);
        }

        public override void Dispose()
        {
            lock (Sync)
            {
                _history.Clear();
            }

            base.Dispose();
        }
    }
}
