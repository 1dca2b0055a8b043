/*
 * Receives a texture as an IOutput and stores it as the mask texture of the wrapped
 * MaskModelSceneObject's MaskModel.
 */
using Evtero.Graphics;
using Evtero.Scene.Outputs;

namespace Evtero.Scene.V2.Outputs
{
	public class MaskModelSceneObjectOutput : IOutput<Texture2D>
	{
		private readonly MaskModelSceneObject _sceneObject;

		public MaskModelSceneObjectOutput(MaskModelSceneObject sceneObject)
		{
			_sceneObject = sceneObject;
		}

		public void SetData(Texture2D data)
		{
			_sceneObject.MaskModel.MaskTexture = data;
		}
	}
}
