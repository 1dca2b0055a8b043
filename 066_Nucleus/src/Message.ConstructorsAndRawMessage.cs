using System.Collections.Generic;

namespace Nucleus
{
    /// <summary>
    /// A message with an optional id, a payload and a mutable header map.
    /// </summary>
    public partial class Message<TPayload>
    {
        public Message(string id, TPayload payload) : this(payload, null)
        {
            Id = id;
        }

        /// <summary>
        /// Id stays null with this constructor.
        /// </summary>
        public Message(TPayload payload) : this(payload, null)
        {
        }
    }
    
    /// <summary>
    /// Message form with metadata, channel and session fields.
    /// </summary>
    public sealed class RawMessage
    {
        public Dictionary<string, object> EventMetaData { get; set; }
        public string Channel { get; set; }
        
        /// <summary>
        /// The string representation of 8 byte unsigned interger.
        /// </summary>
        public string EventNumber { get; set; }

        public string ConnectionId { get; set; }
        public string SessionId { get; set; }
        /// <summary>
        /// An optional identifier to allow de-duplication of EventMessageDto.
        /// </summary>
        public string MessageId { get; set; }
        /// <summary>
        /// The payload for registered EventMessageDto.
        /// </summary>
        public byte[] Payload { get; set; }

        /// <summary>
        /// Content sits next to Payload as a second byte array.
        /// </summary>
        public byte[] Content { get; set; }
    }
}
