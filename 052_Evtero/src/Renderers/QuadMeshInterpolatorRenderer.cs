/*
 * Adds no members: it binds BaseMeshInterpolatorRenderer's renderer type to one implementing
 * IQuadMeshRenderer over the vertex type, so its output goes through a quad renderer.
 */
using Evtero.Graphics;
using Evtero.Graphics.Batching;

namespace Evtero.Renderers
{
    public class QuadMeshInterpolatorRenderer<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>
        : BaseMeshInterpolatorRenderer<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>
        where TIndex : unmanaged
        where TVertex : unmanaged
        where TPosInterpolator : struct, IVertexInterpolator<TVertex>
        where TUvInterpolator : struct, IVertexInterpolator<TVertex>
        where TRenderer : struct, IQuadMeshRenderer<TVertex>
    { }
}
