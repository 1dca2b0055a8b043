/*
 * Keeps its own transform, whose origin is the negated left and top of the default projection
 * planes. Each update gives every child a bounding rectangle of the planes' width and height, then
 * calls the base update with this transform in place of the incoming one.
 */
using Evtero.Components;
using Evtero.Models;
using Evtero.Utils;

namespace Evtero.Scene.V2
{
	public class ProjectionBoundsSceneObject : SceneObject
	{
		private readonly TransformModel _transformModel;

		public ProjectionBoundsSceneObject(Game game) : base(game)
		{
			_transformModel = new TransformModel();
		}

		public override void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorModel, AbstractModel[] customModels)
		{
			ref readonly var planes = ref RenderSupport.DefaultProjectionState.Description.Planes;
			var origin = new Vector2D(-planes.X, -planes.Y);
			// The origin is set only when it differs from the current world origin.
			if (!Vector2D.Equals(ref origin, ref _transformModel.WorldTransform.Origin))
			{
				_transformModel.Origin = origin;
			}
			// Uses the parent node's model if there is one, otherwise the model passed in.
			_transformModel.CalculateWorldParams(ParentTransformModel ?? transformModel);
			var boundingRectangle = new Rectangle(0, 0, (int)planes.Width, (int)planes.Height);
			var children = Children;
			for (var i = 0; i < children.Count; i++)
			{
				children[i].BoundingRect = boundingRectangle;
			}
			base.Update(time, _transformModel, colorModel, customModels);
		}
	}
}
