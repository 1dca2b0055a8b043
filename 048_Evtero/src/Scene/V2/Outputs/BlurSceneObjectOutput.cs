/*
 * Receives a texture as an IOutput and assigns it to the wrapped Blur2SceneObject's renderer,
 * replacing its current texture.
 */
using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V2.Outputs
{
	public class BlurSceneObjectOutput : IOutput<Texture2D>
	{
		private readonly Blur2SceneObject _blurObject;

		public BlurSceneObjectOutput(Blur2SceneObject blurObject)
		{
			_blurObject = blurObject;
		}

		public void SetData(Texture2D data)
		{
			_blurObject.Renderer.Texture = data;
		}
	}
}
