/*
 * Lets layout size any scene object. SetContentInternal stores the content on a
 * SetBoundsLayoutElement, which keeps a preferred size like other such elements. Whenever its
 * element rect changes, the element rewrites the content's BoundingRect to the size it was
 * assigned. The PreferredSize property writes straight through to the element.
 */
using System;
using Evtero.Layouts;
using Evtero.Components;

namespace Evtero.Scene.V2.Layout
{
	public class SetBoundsLayoutElement : PrefferedSizeLayoutElement
	{
		public SceneObject SceneObject;

		protected override void OnElementRectChanged()
		{
			// Until content is set, the field is null, so only the base handling runs.
			if (SceneObject != null)
			{
				// The whole rect is replaced at origin 0,0 and the float size is truncated, e.g.
				// 12.7 by 8.2 becomes 12 by 8.
				SceneObject.BoundingRect = new Rectangle(0, 0, (int)Size.Width, (int)Size.Height);
			}
			// Runs after the bounds update, the opposite order from the sprite and text elements.
			base.OnElementRectChanged();
		}
	}

	/// <summary>
	/// Partial class of <see cref="SetBoundsLayoutElementSceneObject"/>.
	/// </summary>
	public class SetBoundsLayoutElementSceneObject : LayoutElementContentSceneObject<SceneObject, SetBoundsLayoutElement>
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

			map.Register<SetBoundsLayoutElementSceneObject, Size>("PreferredSize",
				(o, v) => o.LayoutElement.PrefferedSize = v,
				o => o.LayoutElement.PrefferedSize);

			#endregion

			return LayoutElementSceneObject<SetBoundsLayoutElement>.RegisterProperties(map);
		}

		public SetBoundsLayoutElementSceneObject(Game game)
			: base(game, new SetBoundsLayoutElement())
		{

		}

		protected override void SetContentInternal(SceneObject content)
		{
			LayoutElement.SceneObject = content;
		}

	}
}
