namespace Messaging.Headers {
    ///<summary>Messaging protocol pre-defined known headers</summary>
    public class MessagingKnownHeadersValues {
        ///<summary>If subscriber subscribes with this value in <see cref="MessagingKnownHeaders.ExplicitConfirmation"/><br /><br />
        /// Tell server, that subscriber will call confirmation callback explicitly after message processing and deserialization completed.<br />
        /// If callback dont called over a period of time, server may report subscriber was unable to process messages.<br />
        /// If subscriber drops connection without sending all the confirmations, server may inform publisher was unable to deliver message<br />
        /// <br />
        /// If message received, and client has no better option then just throw away and ignore it,
        /// it still have to call confirmation callback. Because any message must either be confirmed or declined.
        /// </summary>
        public const string ExplicitConfirmation = "explicit-confirmation";
    }
}
