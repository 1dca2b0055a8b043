/*
 * An output target that assigns each incoming texture to the texture renderer of the given texture
 * renderer node.
 */
using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V3.Outputs
{
	public class TextureRendererNodeOutput : IOutput<Texture2D>
	{
		private readonly TextureRendererNode _node;

		public TextureRendererNodeOutput(TextureRendererNode node)
		{
			_node = node;
		}

		public void SetData(Texture2D data)
		{
			_node.TextureRenderer.Texture = data;
		}
	}
}
