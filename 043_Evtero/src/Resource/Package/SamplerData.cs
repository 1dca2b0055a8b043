/*
 * Sampler state as four single-byte codes for the min and mag filters and the U and V address
 * modes, four bytes in all.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SamplerData
    {
        public byte MinFilter;
        public byte MagFilter;
        public byte AddressModeU;
        public byte AddressModeV;
    }
}
