/*
 * Receives a texture as an IOutput and assigns it to the TextureRenderer of the wrapped
 * TextureRendererSceneObject, replacing its current texture.
 */
using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V2.Outputs
{
	public class TextureRendererSceneObjectOutput : IOutput<Texture2D>
	{
		private readonly TextureRendererSceneObject _sceneObject;

		public TextureRendererSceneObjectOutput(TextureRendererSceneObject sceneObject)
		{
			_sceneObject = sceneObject;
		}

		public void SetData(Texture2D data)
		{
			_sceneObject.TextureRenderer.Texture = data;
		}
	}
}
