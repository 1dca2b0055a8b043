/*
 * Draws a mesh with a generic MeshInterpolatorRenderer whose index, vertex, interpolator and
 * renderer types come from the type arguments. The constructor supplies the renderer to the base,
 * and Draw passes the world transform fields and color by reference along with the render
 * context's mesh batch.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Scene.V2;

namespace Evtero.Scene.V3
{
    public class MeshRendererNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer> : BaseMeshRendererNode<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>
        where TIndex: unmanaged
        where TVertex: unmanaged
        where TPosInterpolator: struct, IVertexInterpolator<TVertex>
        where TUvInterpolator: struct, IVertexInterpolator<TVertex>
        where TRenderer: struct, IMeshRenderer<TIndex, TVertex>
    {
        /// <summary>
        /// The type constraints match those of BaseMeshRendererNode; the renderer struct and the
        /// interpolators must be value types, and the index and vertex types must be unmanaged.
        /// </summary>
        public MeshRendererNode(Game game) 
            : base(
                game, 
                new MeshInterpolatorRenderer<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>())
        {
        }

        /// <summary>
        /// The cast goes through object and expects MeshRenderer to be the MeshInterpolatorRenderer
        /// with these same type arguments, which is what the constructor passes to the base.
        /// </summary>
        public override void Draw(RenderContext renderContext)
        {
            ((MeshInterpolatorRenderer<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer>)(object)MeshRenderer).Draw(
                ref TransformModel.WorldTransform.Position,
                ref TransformModel.WorldTransform.Origin,
                ref TransformModel.WorldTransform.Transform,
                ref TransformModel.WorldColor,
                renderContext.MeshBatch
            );
        }
    }
}
