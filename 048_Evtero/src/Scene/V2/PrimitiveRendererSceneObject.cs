/*
 * Draws one mesh as a scene node. Each draw opens a mesh batch sized to the mesh's index and
 * vertex counts, then adds the mesh with the node's world position, origin, transform and color.
 */
using Evtero.Graphics;
using Evtero.Graphics.States;
using Evtero.Renderers;
using Evtero.Utils;

namespace Evtero.Scene.V2
{
	public class PrimitiveRendererSceneObject : SceneObject
	{
		public readonly Mesh<ushort, Vector2D> Primitive;

		public PrimitiveRendererSceneObject(Game game, Mesh<ushort, Vector2D> primitive) : base(game)
		{
			Primitive = primitive;
		}

		protected override void DrawSelf(RenderContext renderContext)
		{
			renderContext.MeshBatch.BeginBatch(Primitive.PrimitiveType, null, Primitive.Indices.Length, Primitive.Vertices.Length);
			renderContext.MeshBatch.AddMesh(Primitive.Indices, Primitive.Vertices, ref TransformModel.WorldTransform.Position, ref TransformModel.WorldTransform.Origin, ref TransformModel.WorldTransform.Transform, ref TransformModel.WorldColor);
		}
	}
}
