/*
 * An output target that sets each incoming texture as the occlusion texture of the given light map
 * node's renderer.
 */
using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V3.Outputs
{
	public class LightMapOutput : IOutput<Texture2D>
	{
		private readonly LightMapRendererNode _node;

		public LightMapOutput(LightMapRendererNode node)
		{
			_node = node;
		}

		public void SetData(Texture2D data)
		{
			_node.LightMapRenderer.OcclusionTexture = data;
		}
	}
}
