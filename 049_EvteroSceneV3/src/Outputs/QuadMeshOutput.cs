/*
 * An output target that assigns each incoming texture to the mesh renderer of the given quad mesh
 * node.
 */
using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V3.Outputs
{
	public class QuadMeshOutput : IOutput<Texture2D>
	{
		private readonly QuadMeshRendererNode _node;

		public QuadMeshOutput(QuadMeshRendererNode node)
		{
			_node = node;
		}

		public void SetData(Texture2D data)
		{
			_node.MeshRenderer.Texture = data;
		}
	}
}
