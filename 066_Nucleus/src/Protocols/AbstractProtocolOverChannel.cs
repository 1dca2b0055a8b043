/*
 * Connects a protocol to a channel of jobs. Each outgoing payload is wrapped in a Job and written
 * to the channel, and the send waits on that job's completion. A background loop started in
 * BeforeStart reads incoming items and passes each one to OnReceived. AfterStop first completes
 * the writer, then cancels the loop through the shared token source and awaits it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Channels;
using Nucleus.Extensions;
using Nucleus.Logging;

namespace Nucleus.Protocols
{
    /// <summary>
    ///     Abstract class of <see cref="IProtocol{TMessage}" /> to work with  <see cref="Channel{TMessage,TPayload}" />
    /// </summary>
    /// <typeparam name="TMessage">A wrapper of the instance message to be sent</typeparam>
    /// <typeparam name="TChannelPayload">The message instance to be sent</typeparam>
    public abstract class AbstractProtocolOverChannel<TMessage, TChannelPayload> : AbstractProtocol<TMessage, TChannelPayload>
    {
        private static readonly Logger Log = LogManager.GetLogger("AbstractProtocolOverChannel");

        private readonly Channel<Job<TChannelPayload>, TChannelPayload> _channel;
        private          Task                                           _receiveLoopTask;
        private readonly CancellationTokenSource                        _receiveTcs;


        protected AbstractProtocolOverChannel(
            Channel<Job<TChannelPayload>, TChannelPayload> channel,
            LogContext                                     logContext,
            TimeSpan                                       stopHandshakeTimeout)
            : base(logContext, stopHandshakeTimeout)
        {
            _channel = channel;
            // The reader's completion task is passed to AvoidUnobserved in the constructor, so
            // this happens even if BeforeStart is never called.
            _channel.Reader.Completion.AvoidUnobserved(LogContext);
            _receiveTcs = new CancellationTokenSource();
        }

        protected override Task BeforeStart()
        {
            // The loop is started but not awaited, before the base start logic runs. The task is
            // stored so AfterStop can cancel it and wait for it to finish.
            _receiveLoopTask = ReceiveLoop();
            return base.BeforeStart();
        }

        protected override async Task AfterStop(bool graceful)
        {
            Log.Info(LogContext, $"ConnectionId {ConnectionId}: Protocol stopping");

            if (_channel != null)
            {
                Log.Info(LogContext, $"ConnectionId {ConnectionId}: Completing out channel");
                // TryComplete is used because ReceiveLoop's error path may already have completed
                // the writer.
                _channel.Writer.TryComplete();
            }

            if (_receiveLoopTask != null)
            {
                // Cancelling makes WaitToReadAsync throw OperationCanceledException, which
                // ReceiveLoop catches, so this await does not rethrow the cancellation.
                _receiveTcs.Cancel();
                await _receiveLoopTask.ConfigureAwait(false);
            }

            Log.Info(LogContext, $"ConnectionId {ConnectionId}: Protocol stopped");
        }

        protected override async Task SendOther(TChannelPayload message, CancellationToken cancellationToken)
        {
            // The caller's token travels with the payload. Because Completion is awaited below,
            // the send returns only after the job is finished, not just after it is written.
            var job = new Job<TChannelPayload>(message, cancellationToken);

            await _channel.Writer.WritePayloadAsync(job, LogContext, cancellationToken).ConfigureAwait(false);
            Log.Debug(LogContext, $"ConnectionId {ConnectionId}: Message was written to channel");
            await job.Completion.ConfigureAwait(false);
        }

        private async Task ReceiveLoop()
        {
            Log.Info(LogContext, $"ConnectionId {ConnectionId}: Receive loop started");

            try
            {
                // WaitToReadAsync returns false once the writer is completed and the items are
                // drained. A true result can still be followed by a failed TryRead, which only
                // logs a warning.
                while (await _channel.Reader.WaitToReadAsync(_receiveTcs.Token).ConfigureAwait(false))
                    if (_channel.Reader.TryRead(out var item))
                        await OnReceived(item).ConfigureAwait(false);
                    else
                        Log.Warn(LogContext, $"ConnectionId {ConnectionId}: Could not read message from channel");

                // After a normal end of the loop, awaiting Completion surfaces any exception the
                // channel completed with, and the generic catch below handles it.
                await _channel.Reader.Completion.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info(LogContext, $"ConnectionId {ConnectionId}: Receive loop canceled");
            }
            catch (Exception e)
            {
                // After a receive failure, this marks the channel closed for writing, so the later
                // TryComplete in AfterStop has no further effect.
                _channel.Writer.TryComplete();
                Log.Error(LogContext, $"ConnectionId {ConnectionId}: Error receiving message", e);
            }
            finally
            {
                Log.Info(LogContext, $"ConnectionId {ConnectionId}: Receive loop stopped");
            }
        }
    }
}
