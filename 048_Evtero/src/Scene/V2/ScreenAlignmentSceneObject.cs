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
		/// This static is shared by every instance, so changing it affects all screen-aligned
		/// objects.
		/// </summary>
		public static Rectangle DefaultPadding = Rectangle.Empty;

		public Rectangle Padding;
		public bool IgnoreDefaultPadding;

		public override Evtero.Components.PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		/// <summary>
		/// Adds Padding and IgnoreDefaultPadding, then chains to the alignment and SceneObject
		/// entries.
		/// </summary>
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
			// _vector starts as Vector2D.Infinity.
			_vector = Vector2D.Infinity;
		}
	}
}
