/*
 * Draws the interpolator's skinned mesh when one is set. It takes the render mesh, opens a batch
 * sized by its indices and positions with the stored texture, then adds the mesh with the bone
 * transforms and color.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers
{
    public class SkinnedMeshRenderer
    {
        public readonly SkinnedMeshInterpolator SkinnedMeshInterpolator;
        public Texture2D Texture;

        public SkinnedMeshRenderer()
        {
            SkinnedMeshInterpolator = new SkinnedMeshInterpolator();
        }

        public void Draw(TransformOrigin2D[] boneModels, Color color, IMeshBatch meshBatch)
        {
            // Without a skinned mesh, Draw does nothing and opens no batch.
            if (SkinnedMeshInterpolator.SkinnedMesh != null)
            {
                var skinnedMesh = SkinnedMeshInterpolator.GetRenderMesh();

                meshBatch.BeginBatch(skinnedMesh.PrimitiveType, Texture, skinnedMesh.Indices.Length, skinnedMesh.Positions.Length);
                meshBatch.AddSkinnedMesh(ref skinnedMesh, boneModels, ref color);
            }
        }
    }
}
