/*
 * Pins an object's world position to an edge or the centre of the default projection's planes on
 * each aligned axis, overriding the position the base calculation produced. Alignment can be set
 * through the property map either as the enum or as its integer value. Every set marks the world
 * transform dirty. An axis whose alignment matches no switch case keeps its calculated position.
 */
using Evtero.Components;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
	public class ScreenSceneObject : SceneObject
	{
		public override Evtero.Components.PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<ScreenSceneObject, HAlignment>("PosHAlignment",
				(o, v) => o.HAlignment = v,
				o => o._hAlignment);

			map.Register<ScreenSceneObject, VAlignment>("PosVAlignment",
				(o, v) => o.VAlignment = v,
				o => o._vAlignment);

			// The int variants cast without a range check, so an out-of-range number is stored and
			// matches no case in StickToScreenEdge.
			map.Register<ScreenSceneObject, int>("PosHAlignment2",
				(o, v) => o.HAlignment = (HAlignment) v,
				o => (int) o._hAlignment);

			map.Register<ScreenSceneObject, int>("PosVAlignment2",
				(o, v) => o.VAlignment = (VAlignment) v,
				o => (int) o._vAlignment);

			return SceneObject.RegisterProperties(map);
		}

		public static readonly PropertyMap PropertyMap =
			RegisterProperties(new PropertyMap());

		public ScreenSceneObject(Game game)
			: base(game)
		{
		}

		private HAlignment _hAlignment;
		public HAlignment HAlignment
		{
			get { return _hAlignment; }
			set
			{
				_hAlignment = value;
				// Flags the world transform for recalculation so the new alignment takes effect.
				TransformModel.Dirty |= TransformDirty.World;
			}
		}

		private VAlignment _vAlignment;
		public VAlignment VAlignment
		{
			get { return _vAlignment; }
			set
			{
				_vAlignment = value;
				TransformModel.Dirty |= TransformDirty.World;
			}
		}

		private RectangleF _projection;

		public override TransformModel CalculateTransformModel()
		{
			var transformModel = base.CalculateTransformModel();
			// The planes are read on every calculation, so a changed default projection is picked
			// up the next time.
			_projection = RenderSupport.DefaultProjectionState.Description.Planes;
			StickToScreenEdge(transformModel);
			return transformModel;
		}

		/// <summary>
		/// Only WorldTransform.Position is rewritten, after the base has already computed it. For
		/// example, with planes Y=0 and Height=600, Bottom sets Y to 600 and Center sets it to 300.
		/// </summary>
		private void StickToScreenEdge(TransformModel model)
		{
			switch (VAlignment)
			{
				case VAlignment.Top:
					model.WorldTransform.Position.Y = _projection.Y;
					break;
				case VAlignment.Center:
					model.WorldTransform.Position.Y = _projection.Height * 0.5f + _projection.Y;
					break;
				case VAlignment.Bottom:
					model.WorldTransform.Position.Y = _projection.Height + _projection.Y;
					break;
			}

			switch(HAlignment)
			{
				case HAlignment.Left:
					model.WorldTransform.Position.X = _projection.X;
					break;
				case HAlignment.Center:
					model.WorldTransform.Position.X = _projection.Width * 0.5f + _projection.X;
					break;
				case HAlignment.Right:
					model.WorldTransform.Position.X = _projection.Width + _projection.X;
					break;
			}
		}
	}
}
