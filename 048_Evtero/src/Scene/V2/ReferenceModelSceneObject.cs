/*
 * Gives its children the incoming custom models with the transform slot replaced by this node's
 * TransformModel. A single array is allocated once and refilled on every call.
 */
using Evtero.Models;

namespace Evtero.Scene.V2
{
	public class ReferenceModelSceneObject : SceneObject
	{
		private readonly AbstractModel[] _customModels;

		public ReferenceModelSceneObject(Game game) : base(game)
		{
			_customModels = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];
		}

		protected override AbstractModel[] ProcessCustomModels(AbstractModel[] customModels)
		{
			ArrayExtension.CopyFrom(_customModels, customModels);
			_customModels[TransformModel.IntType] = TransformModel;
			return _customModels;
		}
	}
}
