/*
 * Draws a mesh whose vertices carry position, color and texture coordinates, opening a batch with
 * a null texture sized to the mesh's index and vertex counts before adding the whole mesh.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers
{
    public struct TexturePrimitiveRender<TPrimitive> : IPrimitiveRender<TPrimitive>
        where TPrimitive : Mesh<ushort, VertexPosition2DColorTexture>
    {
        public void Render(IMeshBatch batch, TPrimitive mesh, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform,
                ref Color color)
        {
            batch.BeginBatch(mesh.PrimitiveType, null, mesh.Indices.Length, mesh.Vertices.Length);
            batch.AddMesh(mesh.Indices, mesh.Vertices, ref position, ref origin, ref transform, ref color);
        }
    }
}
