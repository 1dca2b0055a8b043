/*
 * An output target that assigns each incoming texture to the renderer of the given mesh renderer
 * node.
 */
using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V3.Outputs
{
	public class MeshOutput : IOutput<Texture2D>
	{
		private readonly AbstractMeshRendererNode _node;

		public MeshOutput(AbstractMeshRendererNode node)
		{
			_node = node;
		}

		public void SetData(Texture2D data)
		{
			_node.Renderer.Texture = data;
		}
	}
}
