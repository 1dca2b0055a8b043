/*
 * Receives a texture as an IOutput and assigns it to the wrapped Glow2SceneObject's renderer,
 * replacing its current texture.
 */
using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V2.Outputs
{
	public class GlowSceneObjectOutput : IOutput<Texture2D>
	{
		private readonly Glow2SceneObject _glowObject;

		public GlowSceneObjectOutput(Glow2SceneObject glowObject)
		{
			_glowObject = glowObject;
		}

		public void SetData(Texture2D data)
		{
			_glowObject.Renderer.Texture = data;
		}
	}
}
