namespace Messaging.Headers {
    /// <summary>Known stomp message headers list</summary>
    public class MessagingKnownHeaders {
        /// <summary>Message dto type name</summary>
        public const string MessageType = "message-type";

        /// <summary>
        /// If subscription has <see cref="MessagingKnownHeaders.ExplicitConfirmation"/> header (with any value)
        /// the client requests an explicit confirmation of messages from the server.
        /// The subscriber MUST send a messaging-specific messaging-confirmation message for each message it receives.
        /// The client MAY send this messaging-confirmation message as part of the transaction that is used to process the message.
        /// </summary>
        public const string ExplicitConfirmation = "explicit-confirmation";
    }
}
