/*
 * Base for nodes that draw an interpolated quad mesh with ushort indices and position/texture
 * vertices. The constructor is protected, so only subclasses create it. Drawing sends the world
 * placement and color to the quad batch.
 */
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
	public class QuadMeshRendererSceneObject : BaseMeshRendererSceneObject<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureQuadMeshRenderer>
	{
		protected QuadMeshRendererSceneObject(Game game)
			: base(game, new QuadMeshInterpolatorRenderer<ushort, VertexPosition2DTexture, PosInterpolator, UvInterpolator, PosTextureQuadMeshRenderer>())
		{
		}

		protected override void DrawSelf(RenderContext renderContext)
		{
			MeshRenderer.Draw(TransformModel.WorldTransform.Position, TransformModel.WorldTransform.Origin, TransformModel.WorldTransform.Transform, TransformModel.WorldColor, renderContext.VertexBasedQuadBatch);
		}
	}
}
