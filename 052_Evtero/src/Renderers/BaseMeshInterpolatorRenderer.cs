using Evtero.Graphics;

namespace Evtero.Renderers
{
    public class BaseMeshInterpolatorRenderer<TIndex, TVertex, TPosInterpolator, TUvInterpolator, TRenderer> : AbstractMeshRenderer
        where TIndex : unmanaged
        where TVertex : unmanaged
        where TPosInterpolator : struct, IVertexInterpolator<TVertex>
        where TUvInterpolator : struct, IVertexInterpolator<TVertex>
        where TRenderer : struct
    {
        /// <summary>
        /// A new TRenderer is a default struct, and it is kept as a field so its state lasts
        /// between calls.
        /// </summary>
        protected TRenderer Renderer;
        public readonly MeshInterpolator<TIndex, TVertex, TPosInterpolator, TUvInterpolator> MeshInterpolator;

        protected BaseMeshInterpolatorRenderer()
        {
            Renderer = new TRenderer();
            // Both interpolator type arguments must be structs implementing IVertexInterpolator
            // for TVertex.
            MeshInterpolator = new MeshInterpolator<TIndex, TVertex, TPosInterpolator, TUvInterpolator>();
        }
    }
}
