namespace Messaging.Confirmation {
    /// <summary>Handles confirmation workflow</summary>
    public interface IMessagingConfirmationObserver {
        /// <summary>Called on message received from server</summary>
        /// <param name="messageId">Received message id</param>
        void MessageReceived(string messageId);

        /// <summary>Called on confirmation callback executed</summary>
        /// <param name="messageId">Confirmed message id</param>
        void MessageConfirmed(string messageId);

        /// <summary>Logs unconfirmed message, prevent memory allocation</summary>
        void Flush(bool leaveLatest = true);
    }
}
