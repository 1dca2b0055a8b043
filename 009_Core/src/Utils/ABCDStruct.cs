/*
 * Groups four unsigned 32-bit values into one value type.
 */
namespace Core.Utils
{
    internal struct ABCDStruct
    {
        public uint A;
        public uint B;
        public uint C;
        public uint D;
    }
}
