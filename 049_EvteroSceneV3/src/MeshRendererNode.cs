/*
 * Draws a mesh through a MeshInterpolatorRenderer built for ushort indices and
 * VertexPosition2DTexture vertices. Draw passes the world position, origin, transform and color of
 * the TransformModel, along with the render context's mesh batch.
 */
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero.Scene.V3
{
    public class MeshRendererNode : BaseMeshRendererNode<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureMeshRenderer>
    {
        /// <summary>
        /// Creates the interpolating renderer with the fixed type arguments and hands it to the
        /// base, which exposes it as MeshRenderer.
        /// </summary>
        public MeshRendererNode(Game game)
            : base(game, new MeshInterpolatorRenderer<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureMeshRenderer>())
        {
        }

        public override void Draw(RenderContext renderContext)
        {
            // Draw the shape
            MeshRenderer.Draw(
                ref this.TransformModel.WorldTransform.Position,
                ref this.TransformModel.WorldTransform.Origin,
                ref this.TransformModel.WorldTransform.Transform,
                ref this.TransformModel.WorldColor,
                renderContext.MeshBatch);
        }
    }
}
