/*
 * Fixed layouts for a mesh header and its vertex element records. The header is 32 bytes, the
 * 8-byte Defines followed by six uints, and each vertex element is 12 bytes.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Mesh
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct MeshHeaderData
    {
        public ulong Defines;
        public uint PrimitiveType;
        public uint VertexElementCount;
        public uint IndexSize;
        public uint IndicesCount;
        public uint Stride;
        public uint VerticesCount;
    }

    [StructLayout( LayoutKind.Sequential, Pack = 4 )]
    public struct VertexElementData
    {
        public uint Offset;
        public uint Format;
        public uint Usage;
    }
}
