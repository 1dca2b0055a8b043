using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V2.Outputs
{
	/// <summary>
	/// Routes a texture output into the glow object's renderer.
	/// </summary>
	public class GlowSceneObjectOutput : IOutput<Texture2D>
	{
		private readonly Glow2SceneObject _obj;

		public GlowSceneObjectOutput(Glow2SceneObject obj)
		{
			_obj = obj;
		}

		public void SetData(Texture2D data)
		{
			_obj.Renderer.Texture = data;
		}
	}
}
