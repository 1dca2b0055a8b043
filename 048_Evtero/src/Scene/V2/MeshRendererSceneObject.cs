/*
 * Mesh scene object using 16-bit indices and 2D textured vertices that draws its mesh into the
 * context's mesh batch with its world transform and world color.
 */
using Evtero.Graphics;
using Evtero.Renderers;
using Evtero.Scene.V2;

namespace Evtero.Scene.V2
{
    public class MeshRendererSceneObject : BaseMeshRendererSceneObject<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureMeshRenderer>
    {
        public MeshRendererSceneObject(Evtero.Game game) : base(game, new MeshInterpolatorRenderer<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureMeshRenderer>())
        {
        }

        protected override void DrawSelf(Evtero.Graphics.RenderContext renderContext)
        {
            // The world position, origin, transform and color fields are passed by reference into
            // the draw call.
            MeshRenderer.Draw(
                ref TransformModel.WorldTransform.Position,
                ref TransformModel.WorldTransform.Origin,
                ref TransformModel.WorldTransform.Transform,
                ref TransformModel.WorldColor,
                renderContext.MeshBatch);
        }
    }
}
