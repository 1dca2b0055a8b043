using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace WebSockets.Core
{
    /// <summary>
    /// A queue whose readers wait asynchronously; once adding is completed it refuses new items
    /// and hands back the ones still queued.
    /// </summary>
    internal sealed class AsyncQueue<T> : IDisposable
    {
        private readonly System.Threading.Channels.Channel<T> _channel = System.Threading.Channels.Channel.CreateUnbounded<T>();

        public bool TryEnqueue(T item)
        {
            return _channel.Writer.TryWrite(item);
        }

        public Task<T> DequeueAsync(CancellationToken cancellationToken)
        {
            return _channel.Reader.ReadAsync(cancellationToken).AsTask();
        }

        public IReadOnlyList<T> CompleteAsyncAdding()
        {
            _channel.Writer.TryComplete();
            var left = new List<T>();
            while (_channel.Reader.TryRead(out var item))
                left.Add(item);
            return left;
        }

        public void Dispose()
        {
            _channel.Writer.TryComplete();
        }
    }
}
