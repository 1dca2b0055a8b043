/*
 * Holds three unsigned 32-bit index fields, laid out in declaration order with at most 4-byte
 * packing, 12 bytes in all.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct ParticleTurbulenceData
    {
        public readonly uint ForceIndex;
        public readonly uint MapNameIndex;
        public readonly uint AreaIndex;
    }
}
