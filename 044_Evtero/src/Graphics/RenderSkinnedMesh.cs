/*
 * Skinned mesh arrays, with SkinnedVertex pairing a bone vertex count and a UV.
 */
using System.Runtime.InteropServices;

namespace Evtero.Graphics
{
    /// <summary>
    /// Sequential with Pack = 4: fields keep their declared order, aligned to at most 4 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SkinnedVertex
    {
        public int BoneVertexCount;

        public Vector2D Uv;
    }

    public struct RenderSkinnedMesh
    {
        public PrimitiveType PrimitiveType;

        public ushort[] Indices;

        public Vector2D[] Positions;

        public Vector2D[] TextureCoordinates;

        public BoneVertex[] BoneVertices;

        public SkinnedVertex[] SkinnedVertices;
    }
}
