/*
 * Holds a payload with string headers and keeps the message id in the headers under "message-id".
 * The acknowledge id falls back to that header unless it is set explicitly.
 */
using System.Collections.Generic;

namespace Nucleus
{
    /// <summary>
    /// A wrapper class for messages
    /// </summary>
    /// <typeparam name="TPayload">The type of the message</typeparam>
    public partial class Message<TPayload>
    {
        public readonly TPayload Payload;
        public readonly IDictionary<string, string> Headers;

        public string Id
        {
            get
            {
                // Returns null when the header is absent.
                return Headers.TryGetValue("message-id", out string value)
                    ? value
                    : null;
            }
            set
            {
                Headers["message-id"] = value;
            }
        }

        private string _messageAcknowledgeId;
        public string AcknowledgeId
        {
            // With Id "7" and no explicit value this gives "7". Setting AcknowledgeId to "ack-1"
            // gives "ack-1", and setting it back to null restores the fallback.
            get { return _messageAcknowledgeId ?? Id; }
            set { _messageAcknowledgeId = value; }
        }

        public Message(TPayload payload, IDictionary<string, string> headers = null)
        {
            Payload = payload;
            // A dictionary passed in is stored as is, so setting Id writes into the caller's
            // dictionary.
            Headers = headers ?? new Dictionary<string, string>();
        }

        public override string ToString()
        {
            return $"Message[id={Id}, ackId={AcknowledgeId}]";
        }
    }
}
