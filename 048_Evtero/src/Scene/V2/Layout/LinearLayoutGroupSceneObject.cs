/*
 * Wraps a LinearLayoutGroup, which keeps separate horizontal and vertical settings, in a scene
 * object and publishes each setting as a named property in one static PropertyMap shared by all
 * instances. Alignment and strategy travel as ints: alignment is cast to SegmentAlignMode, and
 * strategy is an index into DefaultStrategyCollection. The Fill, Fit, Horizontal and Vertical
 * subclasses in this folder only pick the two strategies passed to the constructor.
 */
using System;
using Evtero.Layouts;
using Evtero.Layouts.Segments;
using Evtero.Components;

namespace Evtero.Scene.V2.Layout
{


	/// <summary>
	/// Partial class of <see cref="LinearLayoutGroupSceneObject"/>.
	/// </summary>
	public class LinearLayoutGroupSceneObject : AbstractLayoutGroupSceneObject
	{

		/// <summary>
		/// Built once by RegisterProperties when the type is first used, and returned by
		/// GetPropertyMap for every instance, subclasses included.
		/// </summary>
		public readonly static PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public readonly LinearLayoutGroup LinearLayoutGroup;

		#region Object properties

		#endregion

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

			// Uses the same property names as LayoutGroupSceneObject, but each class registers
			// them in its own map against its own group.
			map.Register<LinearLayoutGroupSceneObject, int>("HLayoutAlign",
				(o, v) => o.LinearLayoutGroup.HorizontalAlign = (SegmentAlignMode)v,
				o => (int)o.LinearLayoutGroup.HorizontalAlign);

			map.Register<LinearLayoutGroupSceneObject, int>("VLayoutAlign",
				(o, v) => o.LinearLayoutGroup.VerticalAlign = (SegmentAlignMode)v,
				o => (int)o.LinearLayoutGroup.VerticalAlign);

			// For example, setting HStrategy to 2 installs DefaultStrategyCollection[2]; the
			// getter returns the installed strategy's IntType rather than a stored index.
			map.Register<LinearLayoutGroupSceneObject, int>("HStrategy",
				(o, v) => o.LinearLayoutGroup.HorizontalStrategy = StrategyCollection.DefaultStrategyCollection[v],
				o => o.LinearLayoutGroup.HorizontalStrategy.IntType);

			map.Register<LinearLayoutGroupSceneObject, int>("VStrategy",
				(o, v) => o.LinearLayoutGroup.VerticalStrategy = StrategyCollection.DefaultStrategyCollection[v],
				o => o.LinearLayoutGroup.VerticalStrategy.IntType);

			// Padding per axis is a Size, while spacing and max size per axis below are plain
			// ints.
			map.Register<LinearLayoutGroupSceneObject, Size>("HPadding",
				(o, v) => o.LinearLayoutGroup.HorizontalPadding = v,
				o => o.LinearLayoutGroup.HorizontalPadding);

			map.Register<LinearLayoutGroupSceneObject, Size>("VPadding",
				(o, v) => o.LinearLayoutGroup.VerticalPadding = v,
				o => o.LinearLayoutGroup.VerticalPadding);


			map.Register<LinearLayoutGroupSceneObject, int>("HSpacing",
				(o, v) => o.LinearLayoutGroup.HorizontalSpacing = v,
				o => o.LinearLayoutGroup.HorizontalSpacing);

			map.Register<LinearLayoutGroupSceneObject, int>("VSpacing",
				(o, v) => o.LinearLayoutGroup.VerticalSpacing = v,
				o => o.LinearLayoutGroup.VerticalSpacing);


			map.Register<LinearLayoutGroupSceneObject, int>("HMaxSize",
				(o, v) => o.LinearLayoutGroup.HorizontalMaxSize = v,
				o => o.LinearLayoutGroup.HorizontalMaxSize);

			map.Register<LinearLayoutGroupSceneObject, int>("VMaxSize",
				(o, v) => o.LinearLayoutGroup.VerticalMaxSize = v,
				o => o.LinearLayoutGroup.VerticalMaxSize);

			#endregion

			// Chaining to SceneObject.RegisterProperties adds the base scene-object properties to
			// this map as well.
			return SceneObject.RegisterProperties(map);
		}

		public LinearLayoutGroupSceneObject(Game game, AbstractStrategy hStrategy, AbstractStrategy vStrategy)
			: base (game, new LinearLayoutGroup(hStrategy, vStrategy))
		{
			// Typed reference to the group created in the base call, used by every registered
			// accessor.
			LinearLayoutGroup = (LinearLayoutGroup)AbstractLayoutGroup;
		}

	}
}
