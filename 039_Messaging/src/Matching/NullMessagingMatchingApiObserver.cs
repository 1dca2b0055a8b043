using System;

namespace Messaging.Matching {
    /// <inheritdoc />
    public class NullMessagingMatchingApiObserver : IMessagingMatchingApiObserver {
        /// <inheritdoc />
        public void Error(MessagingMatchingApiError error, string message = null, Exception e = null) { }
    }
}
