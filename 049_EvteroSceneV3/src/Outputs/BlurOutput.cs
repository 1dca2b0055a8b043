/*
 * An output target that puts each incoming texture on the given blur node's renderer, replacing
 * its current texture.
 */
using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V3.Outputs
{
	public class BlurOutput : IOutput<Texture2D>
	{
		private readonly BlurNode _node;

		public BlurOutput(BlurNode node)
		{
			_node = node;
		}

		public void SetData(Texture2D data)
		{
			_node.Renderer.Texture = data;
		}
	}
}
