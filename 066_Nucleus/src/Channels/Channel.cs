/*
 * A small channel abstraction whose factory, CreateUnbounded, wraps System.Threading.Channels:
 * each abstract member of the reader and writer forwards to the framework's unbounded channel,
 * turning ValueTask results into Task. A Channel pairs a reader and a writer and converts
 * implicitly to either, so it can be passed where only one end is expected. Producers call
 * TryWrite or WaitToWriteAsync and finish with Complete; consumers loop on WaitToReadAsync and
 * then TryRead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Nucleus.Channels
{
    public abstract class ChannelReader<T>
    {
        /// <summary>
        /// Ends when the writer is completed and every item is read; faults with the writer's
        /// error.
        /// </summary>
        public abstract Task Completion { get; }
        /// <summary>
        /// Returns false without waiting when no item is buffered at the moment.
        /// </summary>
        public abstract bool TryRead(out T item);
        public abstract Task<bool> WaitToReadAsync(CancellationToken cancellationToken = default(CancellationToken));
    }

    public abstract class ChannelWriter<T>
    {
        public abstract bool TryWrite(T item);
        public abstract Task<bool> WaitToWriteAsync(CancellationToken cancellationToken = default(CancellationToken));
        public abstract bool TryComplete(Exception error = null);

        /// <summary>
        /// Throwing variant of TryComplete: completing a second time raises
        /// InvalidOperationException.
        /// </summary>
        public void Complete(Exception error = null)
        {
            if (!TryComplete(error))
                throw new InvalidOperationException("The channel has already been completed.");
        }
    }

    /// <summary>
    /// A channel written with TWrite and read as TRead.
    /// </summary>
    public abstract class Channel<TWrite, TRead>
    {
        public ChannelReader<TRead> Reader { get; protected set; }
        public ChannelWriter<TWrite> Writer { get; protected set; }

        /// <summary>
        /// Implicit conversions let a channel be handed over as just its reader or just its writer.
        /// </summary>
        public static implicit operator ChannelReader<TRead>(Channel<TWrite, TRead> channel) => channel.Reader;
        public static implicit operator ChannelWriter<TWrite>(Channel<TWrite, TRead> channel) => channel.Writer;
    }

    public abstract class Channel<T> : Channel<T, T>
    {
    }

    public static class Channel
    {
        public static Channel<T> CreateUnbounded<T>()
        {
            return new UnboundedChannel<T>();
        }

        /// <summary>
        /// Hands the work to the framework's unbounded channel.
        /// </summary>
        private sealed class UnboundedChannel<T> : Channel<T>
        {
            public UnboundedChannel()
            {
                // An unbounded framework channel never makes writers wait, so TryWrite succeeds
                // until the channel is completed.
                var inner = System.Threading.Channels.Channel.CreateUnbounded<T>();
                Reader = new InnerReader(inner.Reader);
                Writer = new InnerWriter(inner.Writer);
            }

            private sealed class InnerReader : ChannelReader<T>
            {
                private readonly System.Threading.Channels.ChannelReader<T> _reader;

                public InnerReader(System.Threading.Channels.ChannelReader<T> reader)
                {
                    _reader = reader;
                }

                public override Task Completion => _reader.Completion;
                public override bool TryRead(out T item) => _reader.TryRead(out item);
                /// <summary>
                /// The framework completes this with false once the channel is completed and
                /// drained, and faults it when completed with an error.
                /// </summary>
                public override Task<bool> WaitToReadAsync(CancellationToken cancellationToken = default(CancellationToken)) =>
                    _reader.WaitToReadAsync(cancellationToken).AsTask();
            }

            private sealed class InnerWriter : ChannelWriter<T>
            {
                private readonly System.Threading.Channels.ChannelWriter<T> _writer;

                public InnerWriter(System.Threading.Channels.ChannelWriter<T> writer)
                {
                    _writer = writer;
                }

                public override bool TryWrite(T item) => _writer.TryWrite(item);
                /// <summary>
                /// For an unbounded channel this completes true at once until completion, then
                /// false.
                /// </summary>
                public override Task<bool> WaitToWriteAsync(CancellationToken cancellationToken = default(CancellationToken)) =>
                    _writer.WaitToWriteAsync(cancellationToken).AsTask();
                /// <summary>
                /// Returns false if already completed; a non-null error makes the reader's
                /// Completion fault with it.
                /// </summary>
                public override bool TryComplete(Exception error = null) => _writer.TryComplete(error);
            }
        }
    }
}
