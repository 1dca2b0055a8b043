using Evtero.Graphics;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers
{
    /// <summary>
    /// Both interpolators are structs, so generic calls on them can bind to the type and skip
    /// boxing.
    /// </summary>
    public class SkinnedMeshRenderer<TPosInterpolator, TUvInterpolator> : AbstractMeshRenderer
        where TPosInterpolator : struct, ISkinnedVertexInterpolator
        where TUvInterpolator : struct, ISkinnedVertexInterpolator
    {
        public readonly SkinnedMeshInterpolator<TPosInterpolator, TUvInterpolator> SkinnedMeshInterpolator;

        public SkinnedMeshRenderer()
        {
            SkinnedMeshInterpolator = new SkinnedMeshInterpolator<TPosInterpolator, TUvInterpolator>();
        }

        /// <summary>
        /// As the non-generic SkinnedMeshRenderer draws: nothing until the interpolator has a
        /// mesh; the batch is opened for its primitive type, texture and counts, then the mesh is
        /// added with the bones' transforms.
        /// </summary>
        public void Draw(TransformOrigin2D[] boneModels, Color color, IMeshBatch meshBatch)
        {
            if (SkinnedMeshInterpolator.SkinnedMesh != null)
            {
                var skinnedMesh = SkinnedMeshInterpolator.GetRenderMesh();

                meshBatch.BeginBatch(skinnedMesh.PrimitiveType, Texture, skinnedMesh.Indices.Length, skinnedMesh.Positions.Length);
                meshBatch.AddSkinnedMesh(in skinnedMesh, boneModels, ref color);
            }
        }
    }
}
