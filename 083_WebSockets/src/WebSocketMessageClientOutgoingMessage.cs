/*
 * Holds one outgoing send: either a single frame or a lazily built frame array, an optional
 * timeout, and a TaskCompletionSource whose task the sender waits on. A token registration made at
 * construction cancels that task when the caller's token is cancelled. Dispose removes the
 * registration, so each message should be disposed once it is finished. Each instance gets a
 * numeric id that appears in its log text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace WebSockets
{
    internal partial class WebSocketMessageClientOutgoingMessage : IDisposable
    {
        /// <summary>
        /// Shared by all instances. In an unchecked context the counter wraps after about 2^31
        /// messages, and the ids then turn negative.
        /// </summary>
        private static int _currentMessageId;
        private readonly int _messageId;

        private CancellationTokenRegistration _cancellationTokenRegistration;

        public readonly Frame Frame;
        public readonly Lazy<Frame[]> Frames;
        public readonly TimeSpan? Timeout;
        public readonly TaskCompletionSource<bool> TaskCompletionSource;
        public readonly CancellationToken CancellationToken;

        private WebSocketMessageClientOutgoingMessage(Frame frame, TimeSpan? timeout,
            TaskCompletionSource<bool> taskCompletionSource, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Ids come from a static counter bumped atomically; each
            // instance keeps the value current at construction, starting at 0.
            _messageId = Interlocked.Increment(ref _currentMessageId) - 1;
            Frame = frame;
            // In this form Frames stays null, so ToString reports the single frame.
            Frames = null;
            Timeout = timeout;
            TaskCompletionSource = taskCompletionSource;
            CancellationToken = cancellationToken;
            RegisterCancellation(cancellationToken);
        }

        public static WebSocketMessageClientOutgoingMessage OneFrameMessage(
            Frame frame, TimeSpan? timeout, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            return new WebSocketMessageClientOutgoingMessage(frame, timeout, tcs, cancellationToken);
        }

        public static WebSocketMessageClientOutgoingMessage MultipleFramesMessage(
            IEnumerable<Frame> frames, TimeSpan? timeout, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>();
            return new WebSocketMessageClientOutgoingMessage(frames, timeout, tcs, cancellationToken);
        }

        public int MessageId
        {
            [DebuggerStepThrough]
            get { return _messageId; }
        }

        /// <summary>
        /// TrySetCanceled returns false once the task has already completed or been cancelled, so a
        /// late cancel leaves a finished send as it is.
        /// </summary>
        public bool TryCancel()
        {
            return TaskCompletionSource.TrySetCanceled();
        }

        /// <summary>
        /// Maps frame opcodes to operation labels. Text and Continuation both map to "Send", so
        /// every fragment of a message reports the same operation. An opcode that is not listed has
        /// no entry, and looking it up with the indexer throws.
        /// </summary>
        public static readonly Dictionary<FrameOpCode, string> OperationNames = new Dictionary<FrameOpCode, string>
        {
            {FrameOpCode.Text, "Send"},
            {FrameOpCode.ConnectionClose, "ClientDisconnected"},
            {FrameOpCode.Ping, "Ping"},
            {FrameOpCode.Pong, "Pong"},
            {FrameOpCode.Continuation, "Send"},
        };

        /// <summary>
        /// Checks Frames.IsValueCreated first, so logging never forces the lazy array to be built;
        /// the frame count appears only once the array already exists.
        /// </summary>
        public override string ToString()
        {
            if (Frame != null)
            {
                return String.Format("[Message: Id: {0}, Frame: {1}]", MessageId, Frame);
            }
            if (Frames != null)
            {
                if (Frames.IsValueCreated)
                {
                    return String.Format("[Message: Id: {0}, {1} frames]", MessageId, Frames.Value.Length);
                }
                return String.Format("[Message: Id: {0}, multiple frames]", MessageId);
            }
            return "[Message: Invalid message]";
        }

        [DebuggerStepThrough]
        private void RegisterCancellation(CancellationToken cancellationToken)
        {
            // If the token is already cancelled, Register runs the callback at once, so the
            // message starts out cancelled. With useSynchronizationContext false, the callback
            // runs on the thread that cancels, not on a captured context.
            _cancellationTokenRegistration = cancellationToken.Register(() => TryCancel(), useSynchronizationContext: false);
        }

        #region IDisposable Members

        /// <summary>
        /// Removes the token registration, so a later cancellation no longer touches this message's
        /// task.
        /// </summary>
        [DebuggerStepThrough]
        public void Dispose()
        {
            _cancellationTokenRegistration.Dispose();
        }

        #endregion
    }
}
