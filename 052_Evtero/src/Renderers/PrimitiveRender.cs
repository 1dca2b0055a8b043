/*
 * Draws a mesh whose vertices are plain 2D positions: it opens an untextured batch sized from the
 * mesh's index and vertex arrays, then adds the mesh, tinted by color.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers
{
    public struct PrimitiveRender<TPrimitive> : IPrimitiveRender<TPrimitive> where TPrimitive : Mesh<ushort, Vector2D>
    {
        public void Render(IMeshBatch batch, TPrimitive mesh, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform,
            ref Color color)
        {
            batch.BeginBatch(mesh.PrimitiveType, null, mesh.Indices.Length, mesh.Vertices.Length);
            batch.AddMesh(mesh.Indices, mesh.Vertices, ref position, ref origin, ref transform, ref color);
        }
    }
}
