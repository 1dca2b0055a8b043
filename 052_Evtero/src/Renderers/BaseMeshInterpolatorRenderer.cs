using Evtero.Graphics;
using Evtero.Graphics.Batching;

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

        /// <summary>
        /// Draws the interpolated mesh through the mesh batch, when TRenderer is an
        /// IMeshRenderer; nothing before a mesh is set.
        /// </summary>
        public void Draw(ref Vector2D position, ref Vector2D origin, ref Matrix2D transform, ref Color color, IMeshBatch meshBatch)
        {
            if (MeshInterpolator.Mesh == null || !(Renderer is IMeshRenderer<TIndex, TVertex>))
                return;
            var mesh = MeshInterpolator.GetRenderMesh();
            meshBatch.BeginBatch(mesh.PrimitiveType, Texture, mesh.Indices.Length, mesh.Vertices.Length);
            ((IMeshRenderer<TIndex, TVertex>)Renderer).Render(meshBatch, mesh.Indices, mesh.Vertices, ref position, ref origin, ref transform, ref color);
        }

        /// <summary>
        /// Draws the interpolated mesh, four vertices a quad, through the quad batch, when
        /// TRenderer is an IQuadMeshRenderer; nothing before a mesh is set.
        /// </summary>
        public void Draw(Vector2D position, Vector2D origin, Matrix2D transform, Color color, QuadBatch quadBatch)
        {
            if (MeshInterpolator.Mesh == null || !(Renderer is IQuadMeshRenderer<TVertex>))
                return;
            var mesh = MeshInterpolator.GetRenderMesh();
            int quadsCount = mesh.Vertices.Length / 4;
            quadBatch.BeginBatch(Texture, quadsCount);
            ((IQuadMeshRenderer<TVertex>)Renderer).Render(quadBatch, mesh.Vertices, quadsCount, ref position, ref origin, ref transform, ref color);
        }
    }
}
