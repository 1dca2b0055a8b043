/*
 * Section header of four uint fields, 16 bytes; ZlibCompressed is a bit value, 1, for Flags, and
 * as a constant it takes no room.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SectionHeader
    {
        public uint SectionsCount;
        public uint SectionsSize;
        public uint UncompressedSize;
        public uint Flags;
        public const uint ZlibCompressed = 1U;
    }
}
