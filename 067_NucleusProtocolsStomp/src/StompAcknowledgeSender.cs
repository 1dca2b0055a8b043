/*
 * Sends STOMP ACK frames for received messages from a single background loop. Callers queue ack
 * ids with AcknowledgeMessage, which signals a wait handle; the loop started by Start drains the
 * queue one id at a time, sending each ACK for the fixed subscription, then waits for the next
 * signal. Stop cancels the token, wakes the loop, waits for it to finish and disposes the token
 * source. Start must run before AcknowledgeMessage, since it creates the wait handle.
 */
using Nucleus.Logging;
using Nucleus.Types;
using Stomp;
using Stomp.Frames;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Nucleus.Protocols.Stomp
{
	public class StompAcknowledgeSender
	{
		private volatile Task _sendLoop;
		private volatile CancellationTokenSource _stopCts;
		private volatile AsyncAutoResetEvent _waitHandle;

		private readonly AbstractProtocol<StompFrameBase, byte[]> _protocol;
		private readonly LogContext _logContext;

		private readonly string _subscriptionId;
		private readonly string _connectionId;
		private readonly StompAcknowledgeMode _acknowledgeMode;

		private readonly Queue<string> _queue;
		private readonly object _queueLock = new object();

		public StompAcknowledgeSender(AbstractProtocol<StompFrameBase, byte[]> protocol, LogContext logContext, string subscriptionId, string connectionId, StompAcknowledgeMode acknowledgeMode)
		{
			_protocol = protocol;
			_logContext = logContext;
			_subscriptionId = subscriptionId;
			_connectionId = connectionId;
			_acknowledgeMode = acknowledgeMode;
			_queue = new Queue<string>();
		}

		public void Start()
		{
			_stopCts = new CancellationTokenSource();
			_waitHandle = new AsyncAutoResetEvent(false);
			_sendLoop = SendLoop();
		}

		public void AcknowledgeMessage(string ackMessageId)
		{
			lock (_queueLock)
			{
				// In ClientSingle mode, pending ids are discarded so only the newest one stays
				// queued; e.g. ids a, b, c queued before the loop runs leave only c to send.
				if (_acknowledgeMode == StompAcknowledgeMode.ClientSingle)
					_queue.Clear();

				_queue.Enqueue(ackMessageId);
				_waitHandle.Set();
			}
		}

		public async Task Stop()
		{
			// Clearing the loop field atomically makes a second Stop, or a Stop without Start,
			// return at once.
			Task sendLoop = Interlocked.Exchange(ref _sendLoop, null);
			if (sendLoop == null)
				return;

			_stopCts.Cancel();
			// The signal wakes a loop blocked in WaitAsync so it can see the cancellation and
			// exit.
			_waitHandle.Set();

			await sendLoop.ConfigureAwait(false);
			_stopCts.Dispose();
			_stopCts = null;
		}

		private async Task SendLoop()
		{
			while (_stopCts.IsCancellationRequested == false)
			{
				// The inner loop drains queued ids until the queue is empty or a stop is
				// requested; the outer loop then sleeps until the next signal.
				while (_stopCts.IsCancellationRequested == false)
				{
					lock (_queueLock)
					{
						if (_queue.Count == 0)
							break;
					}

					await SendAcknowledge().ConfigureAwait(false);
				}

				await _waitHandle.WaitAsync().ConfigureAwait(false);
			}
		}

		private async Task SendAcknowledge()
		{
			string ackId;
			lock (_queueLock)
				ackId = _queue.Dequeue();

			StompAckFrame ackFrame = new StompAckFrame
			{
				Id = ackId,
				SubscriptionId = _subscriptionId
			};

			string message = "ConnectionId " + _connectionId + ": Acknowledging message with ack = " + ackId;
			Log.Debug(_logContext, message);

			// Errors are logged and swallowed so one failed ACK does not end the send loop.
			try
			{
				await _protocol.Send(ackFrame, _stopCts.Token).ConfigureAwait(false);
				Log.Debug(_logContext, message + " successful");
			}
			catch (OperationCanceledException)
			{
				Log.Debug(_logContext, message + " canceled");
			}
			catch (Exception ex)
			{
				Log.Error(_logContext, message + " failed", ex);
			}
		}

		private static readonly Logger Log = LogManager.GetLogger("StompToBinaryProtocol");
	}
}
