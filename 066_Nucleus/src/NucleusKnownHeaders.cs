/*
 * Lowercase names for message headers that carry a message id, a timestamp, the content type and
 * an acknowledge id.
 */
namespace Nucleus
{
    public static class NucleusKnownHeaders
    {
        public const string MessageId = "message-id";
        public const string Timestamp = "timestamp";        
        public const string ContentType = "content-type";
        public const string AcknowledgeId = "acknowledge-id";
    }
}
