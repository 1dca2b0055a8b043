/*
 * Queues outgoing messages and sends them one at a time over a connection on a background loop,
 * with a pass-through path that skips the queue. Start reloads the queue from the delivery
 * manager's undelivered tasks and runs the loop under a token linked to a stop source and a
 * connection-change source. Send enqueues and signals the wait handle, and the loop drains the
 * queue until it is empty or a send fails. Rejected messages wait in a second queue until Resume
 * moves them ahead of the main queue. Both queues are guarded by _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Delivery;
using Nucleus.Extensions;
using Nucleus.Logging;
using Nucleus.Types;

namespace Nucleus
{
    internal class MessageSender<TPayload>
    {
        private static readonly Logger Log = LogManager.GetLogger("MessageSender");

        /// <summary>
        /// Wakes the send loop. Send, Resume, Stop and HandleConnectionChange all set it so that a
        /// loop parked in WaitAsync re-checks its state.
        /// </summary>
        private readonly AsyncAutoResetEvent _waitHandle = new AsyncAutoResetEvent(false);
        /// <summary>
        /// Ids given to pass-through messages. ConfirmDelivery removes an id from here instead of
        /// forwarding it to the delivery manager.
        /// </summary>
        internal readonly List<string> PassThroughIds = new List<string>();

        private readonly IDeliveryObserver _observer;
        private readonly Func<Task<IConnection<Message<TPayload>>>> _getConnection;
        private readonly IDeliveryManager<TPayload> _deliveryManager;
        private readonly Queue<DeliveryTask<TPayload>> _deliveryQueue;
        /// <summary>
        /// Filled only by HandleReject. These tasks are not sent until Resume splices them onto the
        /// front of the main queue.
        /// </summary>
        private readonly Queue<DeliveryTask<TPayload>> _rejectedQueue;
        private readonly LogContext _logContext;

        /// <summary>
        /// Created on each Start and cancelled by Stop. TrySendMessage reads it to tell a stop from
        /// other cancellations.
        /// </summary>
        private CancellationTokenSource _stopCts;
        /// <summary>
        /// The send loop's token is linked to whichever instance was current when Start ran.
        /// </summary>
        private CancellationTokenSource _connectionChangedCts;
        private Task _sendLoop;
        private bool _suspended;
        /// <summary>
        /// Post-incremented per pass-through send, so the first id is passThrough0, the next
        /// passThrough1.
        /// </summary>
        private int _passThroughSerial;

        private readonly object _syncRoot = new object();

        /// <summary>
        /// The empty default handler lets the event be raised without a null check.
        /// </summary>
        public event Action<Exception> Terminated = e => { };

        public MessageSender(IDeliveryManager<TPayload> deliveryManager, Func<Task<IConnection<Message<TPayload>>>> getConnection, IDeliveryObserver deliveryObserver, LogContext logContext)
        {
            _getConnection = getConnection;
            _deliveryQueue = new Queue<DeliveryTask<TPayload>>();
            _rejectedQueue = new Queue<DeliveryTask<TPayload>>();
            _deliveryManager = deliveryManager;
            _observer = deliveryObserver;
            _connectionChangedCts = new CancellationTokenSource();
            _logContext = logContext;
        }

        // API

        public void Start()
        {
            // Fresh sources on every call, so a sender that was stopped can be started again.
            _stopCts = new CancellationTokenSource();
            _connectionChangedCts = new CancellationTokenSource();

            lock (_syncRoot)
            {
                // Clearing before refilling leaves the queue holding exactly the tasks the manager
                // reports as undelivered.
                _deliveryQueue.Clear();

                _deliveryManager.GetUndelivered().ForEach(task => _deliveryQueue.Enqueue(task));
            }

            // The loop ends when either Stop or a connection change cancels its source.
            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_stopCts.Token, _connectionChangedCts.Token);
            // Once the loop finishes, the linked source is disposed. Only a faulted loop is
            // reported, to the observer and to Terminated, with the inner exception; a normal exit
            // raises nothing.
            _sendLoop = CreateSendLoop(linkedCts.Token).ContinueWith(task =>
            {
                try
                {
                    linkedCts.Dispose();
                }
                catch { }

                if (task.IsFaulted)
                {
                    _observer.Terminated("Message sender terminated by abnormal behavior", task.Exception?.InnerException);

                    Terminated(task.Exception?.InnerException);
                }
            }).WithAvoidUnobserved(_logContext);
        }

        public void Suspend()
        {
            // Only the flag is set. A drain already in progress keeps sending until the queue is
            // empty, because the loop checks the flag only between drains.
            if (_suspended)
            {
                return;
            }

            Log.Info(_logContext, "Sending of messages was suspended, only 'pass-through' messages could be sent");
            _suspended = true;
        }

        public void Resume()
        {
            if (!_suspended)
            {
                return;
            }

            Log.Info(_logContext, "Sending of messages was resumed");

            // Immediate sending of the rejected messages after the resume is called
            if (_rejectedQueue.Any())
            {
                // The count is checked outside the lock as a cheap test and again inside it. For
                // example, rejected [r1, r2] and main [d1] become main [r1, r2, d1].
                lock (_syncRoot)
                {
                    if (_rejectedQueue.Any())
                    {
                        Log.Info(_logContext, $"Rejected messages will be resent before the main delivery queue. Count: {_rejectedQueue.Count}");

                        DeliveryTask<TPayload>[] tasks = new DeliveryTask<TPayload>[_rejectedQueue.Count + _deliveryQueue.Count];

                        _rejectedQueue.CopyTo(tasks, 0);
                        _deliveryQueue.CopyTo(tasks, _rejectedQueue.Count);

                        _rejectedQueue.Clear();
                        _deliveryQueue.Clear();

                        foreach (var task in tasks)
                        {
                            _deliveryQueue.Enqueue(task);
                        }
                    }
                }
            }

            // The flag is cleared after the splice, then Set wakes a loop waiting in its suspended
            // branch.
            _suspended = false;
            _waitHandle.Set();
        }

        public async Task Stop()
        {
            _stopCts?.Cancel();

            if (_sendLoop != null)
            {
                // WaitAsync is not given a token, so the loop can observe the cancellation only
                // after this Set wakes it.
                _waitHandle.Set();

                try
                {
                    await _sendLoop.ConfigureAwait(false);
                }
                catch (Exception) { }
            }

            // Cancellation is passed to the delivery manager before the local queue is cleared.
            _deliveryManager.CancelAll();
            lock (_syncRoot)
            {
                _deliveryQueue.Clear();
            }
        }

        /// <summary>
        /// The returned task is the one the delivery manager created; this method only queues it
        /// and wakes the loop.
        /// </summary>
        public Task Send(Message<TPayload> message, CancellationToken cancellationToken)
        {
            var task = _deliveryManager.CreateTask(message, cancellationToken);

            lock (_syncRoot)
            {
                _deliveryQueue.Enqueue(task);
            }

            _waitHandle.Set();

            return task.Task;
        }

        public async Task SendPassThrough(IConnection<Message<TPayload>> connection, Message<TPayload> message, CancellationToken cancellationToken)
        {
            // This path skips the queue and the suspended flag. It completes when the connection
            // reports delivery of this message's assigned id, or ends when the token is cancelled.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            // The id is assigned and the handler subscribed before the send, so a delivery event
            // that fires quickly is still caught.
            var serial = PreparePassThroughMessage(message);
            var handler = CreatePassThroughHandler(serial, tcs);
            connection.MessageDelivered += handler;

            try
            {
                using (cancellationToken.Register(() => tcs.TrySetCanceled()))
                {
                    await connection.Send(message, cancellationToken).ConfigureAwait(false);

                    await tcs.Task.ConfigureAwait(false);
                }
            }
            finally
            {
                // The handler is removed once the send ends, whether delivered, failed or cancelled.
                connection.MessageDelivered -= handler;
            }
        }


        // Internal

        private Action<IConnection<Message<TPayload>>, string> CreatePassThroughHandler(string serialId, TaskCompletionSource<bool> tcs)
        {
            return (conn, messageId) =>
            {
                Log.Debug(_logContext, $"Connection {conn.ConnectionId}, messageId: {messageId}");
                // Delivery events for any other id are ignored, so one connection can serve
                // several pass-through sends at once.
                if (messageId.Equals(serialId))
                {
                    tcs.TrySetResult(true);
                }
            };
        }

        private string PreparePassThroughMessage(Message<TPayload> message)
        {
            var passThroughId = $"passThrough{_passThroughSerial++}";

            message.Id = passThroughId;
            PassThroughIds.Add(passThroughId); // Mark as passThrough to exclude from next deliveryManager.ConfirmDelivery() call

            return passThroughId;
        }

        /// <summary>
        /// Cancelling the source that Start linked ends the current loop. The replacement source is
        /// picked up only by the next Start. Awaiting the loop here waits for that loop to stop.
        /// </summary>
        public async void HandleConnectionChange()
        {
            if (_sendLoop != null)
            {
                Log.Info(_logContext, "Connection changed cancelling sending of current messages");

                _connectionChangedCts.Cancel();
                _connectionChangedCts = new CancellationTokenSource();

                _waitHandle.Set();

                try
                {

                    await _sendLoop.ConfigureAwait(false);

                }
                catch (Exception) { }
            }
        }

        public void HandleReject(Message<TPayload> message)
        {
            lock (_syncRoot)
            {
                // Only the main queue is checked for a duplicate id.
                if (_deliveryQueue.Any(it => it.Id == message.Id))  // If message is already waiting in the deliveryQueue then skip it
                {
                    return;
                }
            }

            Log.Info(_logContext, "Message [id='" + message.Id + "'] -> rejected, added to send queue as rejected message, will be resent");

            // The new task uses CancellationToken.None, so the resend is not tied to the original
            // caller's token.
            var task = _deliveryManager.CreateTask(message, CancellationToken.None);

            lock (_syncRoot)
            {
                _rejectedQueue.Enqueue(task);
            }
        }

        /// <summary>
        /// Pass-through ids are consumed here and never reach the delivery manager.
        /// </summary>
        public void ConfirmDelivery(string messageId)
        {
            if (PassThroughIds.Contains(messageId))
            {
                PassThroughIds.Remove(messageId);
                return;
            }

            _deliveryManager.ConfirmDelivery(messageId);
        }

        /// <summary>
        /// The loop parks on the wait handle while suspended, or after a drain that emptied the
        /// queue. When a drain returns false, the loop goes round again without waiting.
        /// </summary>
        private async Task CreateSendLoop(CancellationToken cancellationToken)
        {
            Log.Info(_logContext, "Send loop started");

            while (!cancellationToken.IsCancellationRequested)
            {
                if (_suspended)
                {
                    await _waitHandle.WaitAsync().ConfigureAwait(false);
                }
                else
                {
                    if (await SendMessages(cancellationToken).ConfigureAwait(false) && !cancellationToken.IsCancellationRequested)
                    {
                        await _waitHandle.WaitAsync().ConfigureAwait(false);
                    }
                }
            }

            Log.Info(_logContext, "Send loop stopped");
        }

        /// <summary>
        /// Returns true when the queue has been emptied and false on the first failed send. By then
        /// the failed task has already been dequeued.
        /// </summary>
        private async Task<bool> SendMessages(CancellationToken cancellationToken)
        {
            try
            {
                while (true)
                {
                    DeliveryTask<TPayload> task;

                    lock (_syncRoot)
                    {
                        if (_deliveryQueue.Count == 0)
                        {
                            break;
                        }

                        // Dequeuing under the lock and sending outside it lets Send and
                        // HandleReject enqueue while a send is awaited.
                        task = _deliveryQueue.Dequeue();
                    }

                    if (!await TrySendMessage(task, cancellationToken).ConfigureAwait(false))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception) { }

            return false;
        }
        // Should not throw any exception
        private async Task<bool> TrySendMessage(DeliveryTask<TPayload> task, CancellationToken cancellationToken)
        {
            var msg = task.Message;
            try
            {
                // A connection is requested for every message.
                var connection = await _getConnection().ConfigureAwait(false);

                await connection.Send(msg, cancellationToken).ConfigureAwait(false);

                // With a non-guaranteed strategy, delivery is confirmed as soon as the send
                // returns. Otherwise confirmation has to arrive through ConfirmDelivery.
                if (!_deliveryManager.DeliveryStrategy.IsGuaranteed)
                {
                    _deliveryManager.ConfirmDelivery(task.Id);
                }
            }
            catch (InvalidOperationException e)
            {
                Log.Warn(_logContext, "Message [id='" + msg.Id + "] send failed. Connection not established", e);

                return false;
            }
            catch (OperationCanceledException e)
            {
                // The stop source is checked first. If it is not cancelled but the linked token
                // is, the cause was a connection change. Any other cancellation came from a
                // different token.
                if (_stopCts.IsCancellationRequested)
                {
                    Log.Info(_logContext, "Message [id='" + msg.Id + "'] send cancelled by stop invocation");

                    return false;
                }

                if (cancellationToken.IsCancellationRequested)
                {
                    Log.Info(_logContext, "Message [id='" + msg.Id + "] send cancelled because of network connection loss");

                    return false;
                }

                Log.Info(_logContext, "Message [id='" + msg.Id + "'] send cancelled. Unhandled behavior", e);

                return false;
            }
            catch (CommunicationException e)
            {
                Log.Warn(_logContext, "Message [id='" + msg.Id + "] send failed because of communication failure", e);

                return false;
            }
            catch (Exception e)
            {
                Log.Warn(_logContext, "Message [id='" + msg.Id + "] send failed. Unhandled behavior", e);

                return false;
            }

            return true;
        }
    }
}
