/*
 * Never encodes: every call returns false and leaves the result null.
 */
namespace Nucleus.Transports.Compression
{
    public class NoOpMessageEncoder : IMessageEncoder
    {
        public bool Encode(byte[] bytes, out byte[] result)
        {
            result = null;
            return false;
        }
    }
}
