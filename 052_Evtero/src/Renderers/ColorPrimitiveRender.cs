/*
 * Draws a mesh of colored 2D vertices in one untextured batch, sized to the mesh's index and
 * vertex counts, then positioned, transformed and tinted by the given values.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers
{
    public struct ColorPrimitiveRender<TPrimitive> : IPrimitiveRender<TPrimitive> 
        where TPrimitive : Mesh<ushort, VertexPosition2DColor>
    {
        public void Render(IMeshBatch batch, TPrimitive mesh, ref Vector2D position, ref Vector2D origin, ref Matrix2D transform,
                ref Color color)
        {
            batch.BeginBatch(mesh.PrimitiveType, null, mesh.Indices.Length, mesh.Vertices.Length);
            batch.AddMesh(mesh.Indices, mesh.Vertices, ref position, ref origin, ref transform, ref color);
        }
    }
}
