/*
 * Gives each child a bounding rectangle sized to the default projection planes, measured in this
 * node's local units. Mode picks which sides are filled, and scripts reach it as the int property
 * ProjectionSizeMode, which defaults to All. CalculateTransformModel builds a world transform on
 * demand from the parent chain, then a projection offset, then this node's own transform.
 */
using Evtero.Components;
using Evtero.Models;
using Evtero.Utils;
using Evtero.Scene.V3;

namespace Evtero.Scene.V2
{
	public class ProjectionSizeSceneObject : SceneObject
	{
		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<ProjectionSizeSceneObject, int>("ProjectionSizeMode",
				(o, v) => o.Mode = (ProjectionSizeMode)v,
				o => (int)o.Mode, (int) ProjectionSizeMode.All);
			return SceneObject.RegisterProperties(map);
		}

		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		public ProjectionSizeMode Mode;

		public ProjectionSizeSceneObject(Game game) : base(game)
		{
			Mode = ProjectionSizeMode.All;
		}

		public override TransformModel CalculateTransformModel()
		{
			// Without a parent, the chain starts from the identity model.
			var parentModel = TransformModel.Identity;
			if (Parent != null)
			{
				parentModel = Parent.CalculateTransformModel();
			}
			var projectionModel = new TransformModel();
			ref readonly var rect = ref RenderSupport.DefaultProjectionState.Description.Planes;
			// Negating the plane position moves coordinates so that the projection's top-left
			// corner maps to zero.
			projectionModel.Origin = new Vector2D(-rect.X, -rect.Y);
			projectionModel.CalculateWorldParams(parentModel);
			// The calculation runs on a new model built from TransformModel, so the node's own
			// model is not recalculated here.
			var transformModel = new TransformModel(TransformModel);
			transformModel.CalculateWorldParams(projectionModel);
			return transformModel;
		}

		public override void Update(GameTime gameTime, TransformModel transformModel, ColorCorrectionModel colorCorrectionModel, AbstractModel[] customModels)
		{
			base.Update(gameTime, transformModel, colorCorrectionModel, customModels);
			// With Mode None, children get an empty rectangle. With only Width or only Height, the
			// other side stays zero.
			var boundingRectangle = Rectangle.Empty;
			if (Mode != ProjectionSizeMode.None)
			{
				ref readonly var rect = ref RenderSupport.DefaultProjectionState.Description.Planes;
				var invScale = new Vector2D();
				// Multiplying by the inverse world scale turns projection size into local units.
				// For example, a width of 1920 with an inverse scale of 0.5 gives 960.5, which
				// truncates to 960, so the +.5f rounds positive values to the nearest integer.
				Matrix2D.ExtractInvScale(ref TransformModel.WorldTransform.Transform, out invScale);
				if ((Mode & ProjectionSizeMode.Width) != 0)
				{
					boundingRectangle.Width = (int)(rect.Width * invScale.X + .5f);
				}
				if ((Mode & ProjectionSizeMode.Height) != 0)
				{
					boundingRectangle.Height = (int)(rect.Height * invScale.Y + .5f);
				}
			}
			var children = Children;
			for (var i = 0; i < children.Count; i++)
			{
				children[i].BoundingRect = boundingRectangle;
			}
		}
	}
}
