using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Graphics.Effects;
using Evtero.Models;

namespace Evtero.Scene.V2
{
	/// <summary>
	/// Adds its own mask, with its own transform and a texture loaded by name, to the masks its
	/// children get, so masks stack down the tree. The V2 counterpart of MultiMaskTextureNode.
	/// </summary>
	public class MultiMaskTextureSceneObject : SceneObject
	{
		public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public override PropertyMap GetPropertyMap() => PropertyMap;

		protected new static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<MultiMaskTextureSceneObject, string>("TextureName", (o, v) => o.TextureName = v, o => o.TextureName);
			map.Register<MultiMaskTextureSceneObject, float>("MaskAngle", (o, v) => o.MaskModel.Angle = v, o => o.MaskModel.Angle);
			map.Register<MultiMaskTextureSceneObject, Vector2D>("MaskOrigin", (o, v) => o.MaskModel.Origin = v, o => o.MaskModel.Origin);
			map.Register<MultiMaskTextureSceneObject, Vector2D>("MaskPosition", (o, v) => o.MaskModel.Position = v, o => o.MaskModel.position);
			map.Register<MultiMaskTextureSceneObject, Vector2D>("MaskSkew", (o, v) => o.MaskModel.Skew = v, o => o.MaskModel.skew);
			map.Register<MultiMaskTextureSceneObject, Vector2D>("MaskScale", (o, v) => o.MaskModel.Scale = v, o => o.MaskModel.scale, Vector2D.One);
			map.Register<MultiMaskTextureSceneObject, int>("MaskMode", (o, v) => o.MultiMaskModel.MaskMode = (MaskMode)v, o => (int)o.MultiMaskModel.MaskMode);
			map.Register<MultiMaskTextureSceneObject, bool>("MaskEnable", (o, v) => o.MaskModel.Enable = v, o => o.MaskModel.Enable);
			map.Register<MultiMaskTextureSceneObject, bool>("MaskNearest", (o, v) => o.MaskModel.Nearest = v, o => o.MaskModel.Nearest);
			return SceneObject.RegisterProperties(map);
		}

		private readonly AbstractModel[] _customModels;

		public readonly IContentManager ContentManager;
		public readonly MaskModel MaskModel;
		public readonly MultiMaskModel MultiMaskModel;
		public string TextureName;

		public MultiMaskTextureSceneObject(Game game, IContentManager manager) : base(game)
		{
			ContentManager = manager;
			// One slot per registered model type, indexed by each model's IntType.
			_customModels = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];
			MaskModel = new MaskModel();
			MultiMaskModel = new MultiMaskModel(MaskModel);
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			MaskModel.Flags |= BaseModelFlags.Recalculate;
			// With no name set, any texture already on the mask stays.
			if (!string.IsNullOrEmpty(TextureName))
				MaskModel.MaskTexture = ContentManager.Load<Texture2D>(TextureName);
		}

		protected override void OnDeinitialize()
		{
			base.OnDeinitialize();
			// Only the reference is dropped; the content manager keeps the texture.
			MaskModel.MaskTexture = null;
		}

		protected override void OnActiveChanged()
		{
			MaskModel.Flags |= BaseModelFlags.Recalculate;
			base.OnActiveChanged();
		}

		protected override AbstractModel[] ProcessCustomModels(AbstractModel[] customModels)
		{
			MaskModel.CalculateWorldParams(TransformModel);

			// Works on a copy so the parent's array stays unchanged; a mask from an ancestor is
			// appended after this object's own.
			ArrayExtension.CopyFrom(_customModels, customModels);
			if (_customModels[MultiMaskModel.IntType] is MultiMaskModel parentMasks)
				MultiMaskModel.AppendFrom(parentMasks);
			else
				MultiMaskModel.ModelsCount = 1;
			_customModels[MultiMaskModel.IntType] = MultiMaskModel;
			return _customModels;
		}
	}
}
