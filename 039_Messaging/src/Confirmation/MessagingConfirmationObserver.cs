/*
 * Tracks the IDs of received messages until they are confirmed, and writes warnings for duplicate
 * receipts and for IDs dropped while still unconfirmed. MessageReceived adds an ID with a receive
 * sequence number, MessageConfirmed removes it, and Flush removes pending IDs and logs them. All
 * three read and change the pending dictionary only while holding one lock object. When the
 * pending count reaches the limit, receiving first flushes all but the most recently received IDs,
 * and Dispose flushes every pending ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nucleus.Logging;

namespace Messaging.Confirmation {
    /// <inheritdoc />
    public class MessagingConfirmationObserver : IMessagingConfirmationObserver, IDisposable {
        private readonly Logger _logger = LogManager.GetLogger("MessagingConfirmationObserver");
        /// <summary>
        /// Pending message ID mapped to its receive sequence number; a higher number means the
        /// message was received later.
        /// </summary>
        private readonly Dictionary<string, long> _waitForConfirmationMessages = new Dictionary<string, long>();
        private readonly int _messagesLimit;
        private readonly int _leaveMessageCount;
        private readonly LogContext _logContext;
        private readonly object _lockMessagesObject = new object();
        /// <summary>
        /// Static, so the received order is shared by all observer instances; it is
        /// incremented atomically.
        /// </summary>
        private static int Counter = 0;

        /// <summary>Default ctor</summary>
        /// <param name="logContext">Log context for this observer</param>
        /// <param name="messagesLimit">When limit reaches, observer is flushed (except <see cref="leaveMessageCount"/> latest messages)</param>
        /// <param name="leaveMessageCount">Limits for a messages will be left after flush</param>
        public MessagingConfirmationObserver(LogContext logContext, int messagesLimit = 256, int leaveMessageCount = 10) {
            _logContext = logContext;
            _messagesLimit = messagesLimit;
            _leaveMessageCount = leaveMessageCount;
        }

        /// <inheritdoc />
        public void MessageReceived(string messageId) {
            string logMessage = null;
            lock (_lockMessagesObject) {
                // Flush takes the same lock again, which C# allows on the same thread. With limit
                // 256 and leave count 10, a receipt at 256 pending removes the 246 oldest, then
                // adds the new ID, leaving 11.
                if (_waitForConfirmationMessages.Count >= _messagesLimit)
                    Flush();

                // A duplicate keeps its first sequence number; the warning is logged after the
                // lock is released.
                if (_waitForConfirmationMessages.ContainsKey(messageId)) {
                    logMessage = $"Message with ID \"{messageId}\" has been already received";
                } else {
                    // Interlocked makes numbers unique and increasing across every instance,
                    // because the counter is static.
                    _waitForConfirmationMessages.Add(messageId, System.Threading.Interlocked.Increment(ref Counter));
                }
            }

            if (!string.IsNullOrEmpty(logMessage)) {
                _logger.Warn(_logContext, logMessage);
            }
        }

        /// <inheritdoc />
        public void MessageConfirmed(string messageId) {
            lock (_lockMessagesObject) {
                // Unknown or already confirmed IDs are ignored without a warning.
                if (_waitForConfirmationMessages.ContainsKey(messageId))
                    _waitForConfirmationMessages.Remove(messageId);
            }
        }

        /// <inheritdoc />
        /// <summary>Log unconfirmed messages</summary>
        /// <param name="leaveLatest">Leave latest received messages</param>
        public void Flush(bool leaveLatest = true) {
            List<string> unconfirmedMessagesIds;
            lock (_lockMessagesObject) {
                // Nothing pending means no removal and no log entry.
                if (!_waitForConfirmationMessages.Any())
                    return;

                if (leaveLatest) {
                    // Sorts newest first and skips the newest _leaveMessageCount. If no more than
                    // that many are pending, the list is empty but a warning is still logged.
                    unconfirmedMessagesIds = _waitForConfirmationMessages
                        .OrderByDescending(x => x.Value)
                        .Skip(_leaveMessageCount)
                        .Select(x => x.Key)
                        .ToList();

                    // ToList above finished the enumeration, so removing keys here does not
                    // disturb it.
                    unconfirmedMessagesIds.ForEach(x => {
                        _waitForConfirmationMessages.Remove(x);
                    });
                } else {
                    unconfirmedMessagesIds = _waitForConfirmationMessages
                        .Select(x => x.Key)
                        .ToList();
                    _waitForConfirmationMessages.Clear();
                }
            }

            var logMessage = leaveLatest
                ? $"Unconfirmed messages limit reached. Flush all except {_leaveMessageCount} latest"
                : "Flush all unconfirmed messages";
            LogUnconfirmedData(logMessage, unconfirmedMessagesIds);
        }

        private void LogUnconfirmedData(string text, IEnumerable<string> messagesList) {
            var warnRecordText = text + $". Unconfirmed messages list [{string.Join(",", messagesList)}]";
            _logger.Warn(_logContext, warnRecordText);
        }

        /// <inheritdoc />
        public void Dispose() {
            // Logs and drops every pending ID, keeping none of the latest.
            Flush(false);
        }
    }
}
