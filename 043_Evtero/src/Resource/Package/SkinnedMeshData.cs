/*
 * Skinned mesh record of eight 4-byte fields, 32 bytes: name and texture indices, a primitive
 * type, and indices locating the index, vertex, bone and per-frame position and UV lists.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SkinnedMeshData
    {
        public uint NameIndex;
        public uint TextureNameIndex;
        public int PrimitiveType;
        public uint IndicesIndex;
        public uint SkinnedVertexIndicesIndex;
        public uint BoneVertexIndicesIndex;
        public uint PositionFramesIndicesIndex;
        public uint UvFramesIndicesIndex;
    }
}
