/*
 * Close status codes, with a formatter for log text.
 */
namespace WebSockets
{
    /// <summary>
    /// RFC 6455 section 7.4.1 status codes.
    /// </summary>
    public enum WebSocketCloseStatus : short
    {
        Normal = 1000,
        GoingAway = 1001,
        ProtocolError = 1002,
        InvalidMessageType = 1003,
        Empty = 1005,
        AbnormalClosure = 1006,
        InvalidPayloadData = 1007,
        PolicyViolation = 1008,
        MessageTooBig = 1009,
        MandatoryExtension = 1010,
        InternalServerError = 1011
    }

    public static class WebSocketCloseStatusExtensions
    {
        public static string ToCloseStatusString(this WebSocketCloseStatus? closeStatus)
        {
            // A status prints as name and number, GoingAway as "GoingAway (1001)"; a missing
            // status prints "None".
            return closeStatus == null ? "None" : $"{closeStatus.Value} ({(int) closeStatus.Value})";
        }
    }
}
