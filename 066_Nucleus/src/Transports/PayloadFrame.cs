/*
 * Groups a frame type with its payload bytes and a reason string.
 */
namespace Nucleus.Transports
{
    internal class PayloadFrame
    {
        public PayloadFrameType FrameType;
        public byte[] Payload;
        public string Reason;
    }
}
