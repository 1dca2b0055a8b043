/*
 * Defines message kinds and an immutable message value created only through static factories; the
 * payload segment shares the caller's array, and a close message keeps its status apart from the
 * reason bytes.
 */
using System;
using System.Text;

namespace WebSockets
{
    public enum WebSocketMessageType
    {
        Text,
        Binary,
        Ping,
        Pong,
        Close
    }

    /// <summary>
    /// A whole received message: its kind, its payload and, for a close message, the status and
    /// reason.
    /// </summary>
    public sealed class WebSocketMessage
    {
        private WebSocketMessage(WebSocketMessageType type, ArraySegment<byte> payload, WebSocketCloseStatus? closeStatus = null)
        {
            Type = type;
            // A default segment, as CloseMessage() passes, has a null array, so it is replaced by
            // an empty one and Text, Count and ToString work for every message.
            Payload = payload.Array == null ? new ArraySegment<byte>(new byte[0]) : payload;
            CloseStatus = closeStatus;
        }

        public WebSocketMessageType Type { get; }
        public ArraySegment<byte> Payload { get; }
        public WebSocketCloseStatus? CloseStatus { get; }

        /// <summary>
        /// Decodes the payload as UTF-8 whatever the message's Type.
        /// </summary>
        public string Text => Encoding.UTF8.GetString(Payload.Array, Payload.Offset, Payload.Count);

        public static WebSocketMessage TextMessage(ArraySegment<byte> payload) => new WebSocketMessage(WebSocketMessageType.Text, payload);
        public static WebSocketMessage TextMessage(byte[] payload) => TextMessage(new ArraySegment<byte>(payload));
        public static WebSocketMessage BinaryMessage(ArraySegment<byte> payload) => new WebSocketMessage(WebSocketMessageType.Binary, payload);
        public static WebSocketMessage BinaryMessage(byte[] payload) => BinaryMessage(new ArraySegment<byte>(payload));
        public static WebSocketMessage PingMessage(ArraySegment<byte> payload) => new WebSocketMessage(WebSocketMessageType.Ping, payload);
        public static WebSocketMessage PongMessage(ArraySegment<byte> payload) => new WebSocketMessage(WebSocketMessageType.Pong, payload);
        /// <summary>
        /// No status and an empty reason, which ToString shows as "Status: None".
        /// </summary>
        public static WebSocketMessage CloseMessage() => new WebSocketMessage(WebSocketMessageType.Close, default(ArraySegment<byte>));

        /// <summary>
        /// The payload here is the reason alone, without the two status bytes.
        /// </summary>
        public static WebSocketMessage CloseMessage(WebSocketCloseStatus closeStatus, ArraySegment<byte> reason) =>
            new WebSocketMessage(WebSocketMessageType.Close, reason, closeStatus);

        /// <summary>
        /// Null for every non-close message; a close with no reason gives an empty string.
        /// </summary>
        public string GetReasonText() => Type == WebSocketMessageType.Close ? Text : null;

        public override string ToString()
        {
            // For example "[Message: Close, Status: Normal (1000), Reason: bye]" or "[Message:
            // Binary, Length: 3]".
            return Type == WebSocketMessageType.Close
                ? $"[Message: Close, Status: {CloseStatus.ToCloseStatusString()}, Reason: {GetReasonText()}]"
                : $"[Message: {Type}, Length: {Payload.Count}]";
        }
    }
}
