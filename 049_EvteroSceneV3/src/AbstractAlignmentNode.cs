/*
 * A container node that places its children at a point a subclass computes from the parent
 * transform. HAlignment and VAlignment are registered as int properties in one shared map,
 * followed by AbstractNode's registrations. Each Update writes that point into a private transform
 * and resolves it against the parent, then updates the children with it. CalculateTransformModel
 * rebuilds the same chain on demand by walking up the parents.
 */
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Components;
 
namespace Evtero.Scene.V3
{
	public abstract class AbstractAlignmentNode : ContainerNode
	{
		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			// The enums are stored and read as ints, so any int the map sets is cast to the enum
			// unchecked.
			map.Register<AbstractAlignmentNode, int>("HAlignment", (o, v) => o.HAlignment = (HAlignment)v, o => (int)o.HAlignment);
			map.Register<AbstractAlignmentNode, int>("VAlignment", (o, v) => o.VAlignment = (VAlignment)v, o => (int)o.VAlignment);
			return AbstractNode.RegisterProperties(map);
		}
		public override PropertyMap GetPropertyMap() { return PropertyMap; }

		#region Alignment
		public HAlignment HAlignment;
		public VAlignment VAlignment;
		#endregion

		
		/// <summary>
		/// One instance per node, overwritten on every Update instead of being allocated per frame.
		/// </summary>
		private readonly TransformModel _model;
		protected abstract ref readonly Vector2D GetPosition(TransformModel parentModel, AbstractModel[] customModels);
		#region AbstractAlignmentNode()
		protected AbstractAlignmentNode(Game game, int capacity = 0) : base(game, capacity)
		{
			_model = new TransformModel();
		}
		#endregion


		/// <summary>
		/// Children are placed under the aligned point: an inner model at GetPosition, under the
		/// parent's.
		/// </summary>
		public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
		{
			// ParentTransformModel, when set, replaces the model passed down by the caller.
			TransformModel parentModel = ParentTransformModel ?? transformModel;
			_model.Position = GetPosition(parentModel, customModels);
			_model.CalculateWorldParams(time.FrameId, parentModel);
			base.Update(time, _model, customModels);
		}

		/// <summary>
		/// Where an alignment puts a point on a span from start of the given length: None keeps 0.
		/// </summary>
		protected static float AlignOffset(int alignment, float start, float length)
		{
			// For example, alignment 2 with start 10 and length 40 gives 10 + 40 * 0.5 = 30;
			// alignment 3 gives 50.
			switch (alignment)
			{
				case 1: return start;
				case 2: return start + length * 0.5f;
				case 3: return start + length;
				default: return 0f;
			}
		}

		#region CalculateTransformModel()
		public override TransformModel CalculateTransformModel()
		{
			TransformModel parentModel = TransformModel.Identity;
			if (_parent != null)
			{
				parentModel = _parent.CalculateTransformModel();
			}

			TransformModel unscaledModel = new TransformModel();
			// No custom models exist outside Update, so the empty collection is passed instead.
			unscaledModel.Position = GetPosition(parentModel, EmptyModelCollection);
			unscaledModel.CalculateWorldParams(parentModel);

			// The node's own TransformModel is copied and resolved relative to the aligned point,
			// so the point itself is computed without it.
			TransformModel result = new TransformModel(TransformModel);
			result.CalculateWorldParams(unscaledModel);
			return result;
		}
		#endregion
	}
}
