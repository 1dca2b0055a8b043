/*
 * Receives a texture as an IOutput and assigns it to the renderer of the wrapped
 * AbstractSkinnedMeshRendererSceneObject.
 */
using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V2.Outputs
{
	public class SkinnedMeshSceneObjectOutput : IOutput<Texture2D>
	{
		private readonly AbstractSkinnedMeshRendererSceneObject _node;

		public SkinnedMeshSceneObjectOutput(AbstractSkinnedMeshRendererSceneObject node)
		{
			_node = node;
		}

		public void SetData(Texture2D data)
		{
			_node.Renderer.Texture = data;
		}
	}
}
