using Evtero.Components;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
	public abstract class AbstractAlignmentSceneObject : SceneObject
	{
		private readonly TransformModel _model;


		public HAlignment HAlignment;
		public VAlignment VAlignment;

		protected abstract ref readonly Vector2D GetPosition(TransformModel parentModel);

		public override Evtero.Components.PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		protected static Evtero.Components.PropertyMap RegisterProperties(Evtero.Components.PropertyMap map)
		{
			map.Register<AbstractAlignmentSceneObject, int>("HAlignment",
				(o, v) => o.HAlignment = (HAlignment) v,
				o => (int) o.HAlignment);

			map.Register<AbstractAlignmentSceneObject, int>("VAlignment",
				(o, v) => o.VAlignment = (VAlignment) v,
				o => (int) o.VAlignment);

			// Subclass entries go in first, then the chain falls through to the SceneObject
			// entries.
			return SceneObject.RegisterProperties(map);
		}


		public static readonly PropertyMap PropertyMap =
			RegisterProperties(new PropertyMap());

		protected AbstractAlignmentSceneObject(Game game) : base(game)
		{
			_model = new TransformModel();
		}

		/// <summary>
		/// The result stacks three layers: the parent's world transform, then the aligned position
		/// from GetPosition, then this object's own TransformModel as an offset on top.
		/// </summary>
		/// <summary>
		/// Children are placed under the aligned point: an inner model at GetPosition, under the
		/// parent's.
		/// </summary>
		public override void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorModel, AbstractModel[] customModels)
		{
			TransformModel parentModel = ParentTransformModel ?? transformModel;
			_model.Position = GetPosition(parentModel);
			_model.CalculateWorldParams(time.FrameId, parentModel);
			base.Update(time, _model, colorModel, customModels);
		}

		/// <summary>
		/// Where an alignment puts a point on a span from start of the given length: None keeps 0.
		/// </summary>
		protected static float AlignOffset(int alignment, float start, float length)
		{
			switch (alignment)
			{
				case 1: return start;
				case 2: return start + length * 0.5f;
				case 3: return start + length;
				default: return 0f;
			}
		}

		public override TransformModel CalculateTransformModel()
		{
			// With no parent, alignment is worked out against the identity transform.
			TransformModel parentModel = TransformModel.Identity;
			if (Parent != null)
			{
				parentModel = Parent.CalculateTransformModel();
			}

			TransformModel screenModel = new TransformModel();
			screenModel.Position = GetPosition(parentModel);
			screenModel.CalculateWorldParams(parentModel);

			// The object's own TransformModel is copied, so the world values worked out here are
			// never written back into it.
			TransformModel customModel = new TransformModel(TransformModel);
			customModel.CalculateWorldParams(screenModel);

			return customModel;
		}
	}
}
