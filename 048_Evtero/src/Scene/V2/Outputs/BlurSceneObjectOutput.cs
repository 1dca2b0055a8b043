using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V2.Outputs
{
	/// <summary>
	/// Routes a texture output into the blur object's renderer.
	/// </summary>
	public class BlurSceneObjectOutput : IOutput<Texture2D>
	{
		private readonly Blur2SceneObject _obj;

		public BlurSceneObjectOutput(Blur2SceneObject obj)
		{
			_obj = obj;
		}

		public void SetData(Texture2D data)
		{
			_obj.Renderer.Texture = data;
		}
	}
}
