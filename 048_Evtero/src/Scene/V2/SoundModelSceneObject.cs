/*
 * Carries a sound model whose volume, registered with default 1, combines with the sound model
 * inherited from ancestors. The combined model is then passed down to children in place of the
 * inherited one.
 */
using Evtero.Components;
using Evtero.Models;
using Evtero.Utils;

namespace Evtero.Scene.V2
{
	public class SoundModelSceneObject : SceneObject
	{
		private readonly AbstractModel[] _customModels;

		public readonly SoundModel SoundModel;

		public override Evtero.Components.PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		protected static Evtero.Components.PropertyMap RegisterProperties(Evtero.Components.PropertyMap map)
		{
			map.Register<SoundModelSceneObject, float>("Volume",
				(o, v) => o.SoundModel.Volume = v,
				o => o.SoundModel.Volume,
				1f
			);

			return SceneObject.RegisterProperties(map);
		}

		public static readonly PropertyMap PropertyMap = 
			RegisterProperties(new PropertyMap());

		public SoundModelSceneObject(Game game) : base(game)
		{
			SoundModel = new SoundModel();
			// Sized to the registry's model count so every model type index, including the sound
			// slot, fits.
			_customModels = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];
		}

		protected override AbstractModel[] ProcessCustomModels(AbstractModel[] customModels)
		{
			// The sound slot is replaced in this object's own array, not the one passed in. A
			// missing inherited sound model falls back to Identity.
			_customModels.CopyFrom(customModels);
			SoundModel.CalculateWorldParams((SoundModel)_customModels[SoundModel.IntType] ?? SoundModel.Identity);
			_customModels[SoundModel.IntType] = SoundModel;
			return _customModels;
		}
	}
}
