namespace Messaging.Confirmation {
    /// <summary>Message confirmation dto</summary>
    public class ConfirmationDto {
        /// <summary>Confirmation</summary>
        /// <param name="messageId">MessageId of confirmed message</param>
        /// <param name="messageType">Message type of confirmed message</param>
        public ConfirmationDto(string messageId, string messageType) {
            // Fields are public and lower-case, matching the serialized names the formatter
            // writes.
            messageToConfirm = new MessageToConfirm {
                messageId = messageId,
                messageType = messageType
            };
        }

        /// <summary>Object contained data about confirmed message</summary>
        public MessageToConfirm messageToConfirm;

        /// <summary>Confirmed message data</summary>
        public class MessageToConfirm {
            /// <summary>MessageId of confirmed message</summary>
            public string messageId;

            /// <summary>Message type of confirmed message</summary>
            public string messageType;
        }
    }
}
