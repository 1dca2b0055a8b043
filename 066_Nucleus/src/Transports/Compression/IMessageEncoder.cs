/*
 * Encode reports success as a bool and returns the output through an out parameter.
 */
namespace Nucleus.Transports.Compression
{
    public interface IMessageEncoder
    {
        bool Encode(byte[] bytes, out byte[] result);
    }
}
