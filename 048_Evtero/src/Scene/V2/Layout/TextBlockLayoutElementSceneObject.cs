using System;
using Evtero.Layouts;
using Evtero.Components;

namespace Evtero.Scene.V2.Layout
{
	/// <summary>
	/// Partial class of <see cref="TextBlockLayoutElementSceneObject"/>.
	/// </summary>
	public class TextBlockLayoutElementSceneObject : LayoutElementContentSceneObject<MultilineTextRendererSceneObject, TextBlockLayoutElement>
	{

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

			map.Register<TextBlockLayoutElementSceneObject, Size>("PreferredSize",
				(o, v) => o.LayoutElement.PrefferedSize = v,
				o => o.LayoutElement.PrefferedSize);

			#endregion

			return LayoutElementSceneObject<TextBlockLayoutElement>.RegisterProperties(map);
		}

		public TextBlockLayoutElementSceneObject(Game game)
			: base(game, new TextBlockLayoutElement())
		{

		}

		protected override void SetContentInternal(MultilineTextRendererSceneObject content)
		{
			// Only the renderer is passed to the element; later swaps of the content's renderer
			// are not followed.
			LayoutElement.TextBlockRenderer = content.TextBlockRenderer;
		}

	}
}
