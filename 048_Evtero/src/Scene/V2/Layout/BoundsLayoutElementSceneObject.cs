/*
 * Exposes a BoundsLayoutElement as a scene node whose content SceneObject supplies the element's
 * bounds. The static PropertyMap adds stretch, alignment and preferred-size properties on top of
 * the base layout properties.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Layouts;
using Evtero.Renderers;
using Evtero.Utils;
using Size = Evtero.Size;

namespace Evtero.Scene.V2.Layout
{
	public class BoundsLayoutElementSceneObject : LayoutElementContentSceneObject<SceneObject, BoundsLayoutElement>
	{
		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());


		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		/// <summary>
		/// Each registration pairs a name with a setter and getter on the node's LayoutElement. The
		/// map is then passed to LayoutElementSceneObject, so its MinSize, FreeSpacePart,
		/// MinimumFromPref and Ignore entries land in the same map.
		/// </summary>
		protected new static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<BoundsLayoutElementSceneObject, Size>("PreferredSize", (o, v) => o.LayoutElement.PrefferedSize = v, o => o.LayoutElement.PrefferedSize);
			map.Register<BoundsLayoutElementSceneObject, bool>("PreferredFromReal", (o, v) => o.LayoutElement.PrefferedFromReal = v, o => o.LayoutElement.PrefferedFromReal);
			map.Register<BoundsLayoutElementSceneObject, StretchMode>("StretchMode", (o, v) => o.LayoutElement.StretchMode = v, o => o.LayoutElement.StretchMode);
			map.Register<BoundsLayoutElementSceneObject, StretchDirection>("StretchDirection", (o, v) => o.LayoutElement.StretchDirection = v, o => o.LayoutElement.StretchDirection);
			map.Register<BoundsLayoutElementSceneObject, HAlignment>("HAlignment", (o, v) => o.LayoutElement.HAlignment = v, o => o.LayoutElement.HAlignment);
			map.Register<BoundsLayoutElementSceneObject, VAlignment>("VAlignment", (o, v) => o.LayoutElement.VAlignment = v, o => o.LayoutElement.VAlignment);
			return LayoutElementSceneObject<BoundsLayoutElement>.RegisterProperties(map);
		}

		public BoundsLayoutElementSceneObject(Evtero.Game game) : base(game, new BoundsLayoutElement())
		{
		}

		/// <summary>
		/// Points the layout element at the content, so its real and preferred sizes follow the
		/// content's BoundingRect.
		/// </summary>
		protected override void SetContentInternal(SceneObject content)
		{
			LayoutElement.SceneObject = content;
		}
	}
}
