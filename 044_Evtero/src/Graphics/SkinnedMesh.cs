namespace Evtero.Graphics
{
    /// <summary>
    /// A 2D mesh whose vertices follow bones: each skinned vertex is weighted over its bone
    /// vertices, and the keyframes move the bone vertices (PositionFrames) and the texture
    /// coordinates (UvFrames). SkinnedMeshInterpolator blends two keyframes into a drawable mesh.
    /// </summary>
    public class SkinnedMesh
    {
        public PrimitiveType PrimitiveType;

        public ushort[] Indices;

        public BoneVertex[] BoneVertices;

        public SkinnedVertex[] SkinnedVertices;

        /// <summary>
        /// One offset per bone vertex in each position keyframe.
        /// </summary>
        public Vector2D[][] PositionFrames;

        /// <summary>
        /// One texture coordinate offset per skinned vertex in each UV keyframe.
        /// </summary>
        public Vector2D[][] UvFrames;
    }
}
