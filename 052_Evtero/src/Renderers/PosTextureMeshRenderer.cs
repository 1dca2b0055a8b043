/*
 * Submits a textured-vertex mesh straight to the mesh batch without calling BeginBatch, so the
 * caller must already have opened a suitable batch.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers
{
    public struct PosTextureMeshRenderer : IMeshRenderer<ushort, VertexPosition2DTexture>
    {
        public void Render(IMeshBatch meshBatch, ushort[] indices, VertexPosition2DTexture[] vertices, ref Vector2D pos,
            ref Vector2D orig, ref Matrix2D transform, ref Color color)
        {
            meshBatch.AddMesh(indices, vertices, ref pos, ref orig, ref transform, ref color);
        }
    }
}
