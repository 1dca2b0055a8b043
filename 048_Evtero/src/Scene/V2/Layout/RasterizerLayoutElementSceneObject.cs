using System;
using Evtero.Layouts;
using Evtero.Components;

namespace Evtero.Scene.V2.Layout
{
	/// <summary>
	/// Partial class of <see cref="RasterizerLayoutElementSceneObject"/>.
	/// </summary>
	public class RasterizerLayoutElementSceneObject : LayoutElementContentSceneObject<RasterizerSceneObject, RasterizerLayoutElement>
	{

		/// <summary>
		/// Hides the inherited static map with one that adds PreferredSize on top of the base
		/// element properties.
		/// </summary>
		public readonly new static PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		#region Object properties

		#endregion

		#region Object methods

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

			// Sets the element's fixed preferred size that the layout uses for this element.
			map.Register<RasterizerLayoutElementSceneObject, Size>("PreferredSize",
				(o, v) => o.LayoutElement.PrefferedSize = v,
				o => o.LayoutElement.PrefferedSize);

			#endregion

			// Base element properties are registered into the same map after PreferredSize.
			return LayoutElementSceneObject<RasterizerLayoutElement>.RegisterProperties(map);
		}

		public RasterizerLayoutElementSceneObject(Game game)
			: base(game, new RasterizerLayoutElement())
		{

		}

		protected override void SetContentInternal(RasterizerSceneObject content)
		{
			// Only the RasterizerModel is shared with the element; the content object itself is
			// not kept.
			LayoutElement.RasterizerModel = content.RasterizerModel;
		}

	}
}
