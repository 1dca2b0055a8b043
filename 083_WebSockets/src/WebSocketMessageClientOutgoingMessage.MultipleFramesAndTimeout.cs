/*
 * Creates an outgoing message made of several frames and builds the text logged when it times out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WebSockets
{
    internal partial class WebSocketMessageClientOutgoingMessage
    {
        private WebSocketMessageClientOutgoingMessage(IEnumerable<Frame> frames, TimeSpan? timeout,
            TaskCompletionSource<bool> taskCompletionSource, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Increment returns the new count, so subtracting one gives each message the counter's
            // previous value, unique even across threads.
            _messageId = Interlocked.Increment(ref _currentMessageId) - 1;
            Frame = null;
            // The frame sequence is enumerated once, on first access to Frames.Value, and then
            // cached.
            Frames = new Lazy<Frame[]>(() => frames.ToArray());
            Timeout = timeout;
            TaskCompletionSource = taskCompletionSource;
            CancellationToken = cancellationToken;
            RegisterCancellation(cancellationToken);
        }

        /// <summary>
        /// Names the operation after the message's first frame, for the timeout log line.
        /// </summary>
        public string GetTimeoutMessage()
        {
            // Falls back to Continuation when there is neither a single frame nor any frame in the
            // list.
            var opCode = Frame != null ? Frame.OpCode : Frames.Value.Length > 0 ? Frames.Value[0].OpCode : FrameOpCode.Continuation;
            string operation;
            if (!OperationNames.TryGetValue(opCode, out operation))
                operation = opCode.ToOpCodeName();
            return String.Format("{0} of message {1} timed out", operation, MessageId);
        }
    }
}
