/*
 * Receives a texture as an IOutput and assigns it to the renderer of the wrapped
 * AbstractMeshRendererSceneObject.
 */
using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V2.Outputs
{
	public class MeshSceneObjectOutput : IOutput<Texture2D>
	{
		private readonly AbstractMeshRendererSceneObject _node;

		public MeshSceneObjectOutput(AbstractMeshRendererSceneObject node)
		{
			_node = node;
		}

		public void SetData(Texture2D data)
		{
			_node.Renderer.Texture = data;
		}
	}
}
