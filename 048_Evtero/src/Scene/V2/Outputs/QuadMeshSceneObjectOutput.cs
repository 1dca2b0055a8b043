/*
 * Receives a texture as an IOutput and assigns it to the MeshRenderer of the wrapped
 * QuadMeshRendererSceneObject.
 */
using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V2.Outputs
{
	public class QuadMeshSceneObjectOutput : IOutput<Texture2D>
	{
		private readonly QuadMeshRendererSceneObject _node;

		public QuadMeshSceneObjectOutput(QuadMeshRendererSceneObject node)
		{
			_node = node;
		}

		public void SetData(Texture2D data)
		{
			_node.MeshRenderer.Texture = data;
		}
	}
}
