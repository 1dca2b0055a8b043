/*
 * Reports a failed matching call along with the raw response text and the deserialized response.
 * Either of these may be null. One constructor also keeps the underlying exception as its inner
 * exception.
 */
using System;
using Nucleus;

namespace Messaging.Matching {
    /// <summary>Thrown to indicate that <see cref="IMessagingMatchingApi"/> call went badly</summary>
    public class MessagingMatchingException : CommunicationException {
        /// <summary>Default ctor</summary>
        public MessagingMatchingException(string message, string responseString, MessagingMatchResponse response)
            : base(message) {
            ResponseString = responseString;
            Response = response;
        }

        /// <summary>Default ctor</summary>
        public MessagingMatchingException(string message, string responseString, MessagingMatchResponse response, Exception innerException) 
            : base(message, innerException) {
            ResponseString = responseString;
            Response = response;
        }

        /// <summary>Server response</summary>
        public string ResponseString { get; }

        /// <summary>Deserialized response</summary>
        public MessagingMatchResponse Response { get; }
    }
}
