/*
 * Wraps a LayoutGroup in a scene object and publishes its alignment, padding, spacing, max size
 * and strategy as named properties. Every instance returns the one static PropertyMap from
 * GetPropertyMap. RegisterProperties fills that map once and then passes it on so the scene-object
 * base properties land in it too. The constructor creates the group for the base and keeps a typed
 * reference for the property accessors.
 */
using Evtero.Layouts;
using Evtero.Layouts.Elements;
using Evtero.Components;
using Evtero.Scene.V2;

namespace Evtero.Scene.V2.Layout
{
	/// <summary>
	/// Partial class of <see cref="LayoutGroupSceneObject"/>.
	/// </summary>
	public class LayoutGroupSceneObject : AbstractLayoutGroupSceneObject
	{

		public readonly static PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public readonly LayoutGroup LayoutGroup;

		#region Generic Overrides

		/// <summary>
		/// Gets the properties this object has.
		/// </summary>
		/// <returns>The property map.</returns>
		public override PropertyMap GetPropertyMap() { return PropertyMap; }

		#endregion

		/// <summary>
		/// Registers properties in the property map.
		/// </summary>
		/// <returns>The PropertyMap.</returns>
		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			#region Properties

			// The int is cast straight to SegmentAlignMode and back, so stored values are the
			// enum's numeric values.
			map.Register<LayoutGroupSceneObject, int>("HLayoutAlign",
				(o,v) => o.LayoutGroup.HorizontalAlign = (Layouts.Segments.SegmentAlignMode)v,
				o => (int)o.LayoutGroup.HorizontalAlign);

			map.Register<LayoutGroupSceneObject, int>("VLayoutAlign",
				(o, v) => o.LayoutGroup.VerticalAlign = (Layouts.Segments.SegmentAlignMode)v,
				o => (int)o.LayoutGroup.VerticalAlign);

			map.Register<LayoutGroupSceneObject, Rectangle>("Padding",
				(o, v) => o.LayoutGroup.Padding = v,
				o => o.LayoutGroup.Padding);

			map.Register<LayoutGroupSceneObject, Size>("Spacing",
				(o, v) => o.LayoutGroup.Spacing = v,
				o => o.LayoutGroup.Spacing);

			map.Register<LayoutGroupSceneObject, Size>("MaxSize",
				(o, v) => o.LayoutGroup.MaxSize = v,
				o => o.LayoutGroup.MaxSize);

			// Setting indexes DefaultStrategyCollection with the int; reading reports the current
			// strategy's IntType.
			map.Register<LayoutGroupSceneObject, int>("Strategy",
				(o, v) => o.LayoutGroup.Strategy = StrategyCollection.DefaultStrategyCollection[v],
				o => o.LayoutGroup.Strategy.IntType);

			#endregion

			// Chaining to SceneObject.RegisterProperties puts the base scene-object properties
			// into the same shared map.
			return SceneObject.RegisterProperties(map);
		}

		public LayoutGroupSceneObject(Game game, AbstractStrategy strategy)
			: base(game, new LayoutGroup(strategy))
		{
			// Recovers the concrete LayoutGroup from the base's AbstractLayoutGroup so the
			// registered accessors can reach its members.
			LayoutGroup = (LayoutGroup)AbstractLayoutGroup;
		}

	}
}
