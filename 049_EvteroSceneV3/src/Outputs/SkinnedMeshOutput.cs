/*
 * An output target that assigns each incoming texture to the renderer of the given skinned mesh
 * renderer node.
 */
using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V3.Outputs
{
	public class SkinnedMeshOutput : IOutput<Texture2D>
	{
		private readonly AbstractSkinnedMeshRendererNode _node;

		public SkinnedMeshOutput(AbstractSkinnedMeshRendererNode node)
		{
			_node = node;
		}

		public void SetData(Texture2D data)
		{
			_node.Renderer.Texture = data;
		}
	}
}
