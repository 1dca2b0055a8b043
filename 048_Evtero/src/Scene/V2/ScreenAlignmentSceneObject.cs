/*
 * Aligns children to a point on the default projection's planes, narrowed by padding. It then
 * converts that screen point into the parent's local space, so the base class can use it as a
 * position. Per-object Padding is added to the shared static DefaultPadding unless
 * IgnoreDefaultPadding is set. The result lives in a reused field returned by reference.
 */
using Evtero.Components;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
	public class ScreenAlignmentSceneObject : AbstractAlignmentSceneObject
	{
		private Vector2D _vector;
		private Vector2D _invVector;

		/// <summary>
		/// Static and shared by every instance; changing it moves each instance that does not
		/// ignore it on its next position calculation.
		/// </summary>
		public static Rectangle DefaultPadding = Rectangle.Empty;

		public Rectangle Padding;
		public bool IgnoreDefaultPadding;

		public override Evtero.Components.PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		protected static Evtero.Components.PropertyMap RegisterProperties(Evtero.Components.PropertyMap map)
		{
			map.Register<ScreenAlignmentSceneObject, Rectangle>("Padding",
				(o, v) => o.Padding = v,
				o => o.Padding);

			map.Register<ScreenAlignmentSceneObject, bool>("IgnoreDefaultPadding",
				(o, v) => o.IgnoreDefaultPadding = v,
				o => o.IgnoreDefaultPadding);

			return AbstractAlignmentSceneObject.RegisterProperties(map);
		}


		public static readonly PropertyMap PropertyMap =
			RegisterProperties(new PropertyMap());

		public ScreenAlignmentSceneObject(Game game) : base(game)
		{
			_vector = Vector2D.Infinity;
		}

		/// <summary>
		/// The point of the screen (the default projection) that the alignments name, inside the
		/// padding, in the parent's units. An axis with no alignment stays at the parent's 0.
		/// </summary>
		protected override ref readonly Vector2D GetPosition(TransformModel parentModel)
		{
			return ref AlignToScreen(RenderSupport.DefaultProjectionState.Description.Planes, parentModel);
		}

		private ref readonly Vector2D AlignToScreen(RectangleF planes, TransformModel parentModel)
		{
			// Padding combines field by field: DefaultPadding (10,0,10,0) plus Padding (5,0,0,0)
			// gives (15,0,10,0). Width and Height act as right and bottom insets.
			Rectangle padding = IgnoreDefaultPadding ? Padding : new Rectangle(DefaultPadding.X + Padding.X, DefaultPadding.Y + Padding.Y,
				DefaultPadding.Width + Padding.Width, DefaultPadding.Height + Padding.Height);
			// With planes X=0 and Width=800 and padding X=15 and Width=10, the span starts at 15
			// and is 775 long, so Right gives 790 and Center 402.5.
			_vector.X = AlignOffset((int)HAlignment, planes.X + padding.X, planes.Width - padding.X - padding.Width);
			_vector.Y = AlignOffset((int)VAlignment, planes.Y + padding.Y, planes.Height - padding.Y - padding.Height);
			// Maps the screen point through the inverse of the parent's world transform into the
			// parent's local coordinates.
			TransformOrigin2D.InvertTransformVector(in parentModel.WorldTransform, in _vector, out _invVector);
			if (HAlignment == Renderers.HAlignment.None)
				_invVector.X = 0f;
			if (VAlignment == Renderers.VAlignment.None)
				_invVector.Y = 0f;
			return ref _invVector;
		}
	}
}
