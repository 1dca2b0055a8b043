/*
 * Passes textured vertices and a quad count unchanged to QuadBatch.AddQuads; it opens no batch, so
 * the caller must have begun one first.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers
{
    public struct PosTextureQuadMeshRenderer : IQuadMeshRenderer<VertexPosition2DTexture>
    {
        public void Render(QuadBatch quadBatch, VertexPosition2DTexture[] vertices, int quadsCount, ref Vector2D pos,
            ref Vector2D orig, ref Matrix2D transform, ref Color color)
        {
            quadBatch.AddQuads(vertices, quadsCount, ref pos, ref orig, ref transform, ref color);
        }
    }
}
