/*
 * Lets any scene node be laid out as content: setting content hands the node to a
 * BoundsLayoutElement, which sizes itself from that node's bounds. A static PropertyMap exposes
 * preferred size, stretch, alignment and flag settings by name, on top of the entries
 * LayoutElementNode registers.
 */
using Evtero.Components;
using Evtero.Layouts;
using Evtero.Renderers;

namespace Evtero.Scene.V3.Layout
{
	public class BoundsLayoutElementNode : LayoutElementContentNode<AbstractNode, BoundsLayoutElement>
	{
		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			// Each entry pairs a setter and a getter with a default value. Enum settings are
			// stored as int and cast in both directions, so the map only deals in plain integers.
			map.Register("PreferredSize", delegate(BoundsLayoutElementNode o, Size v)
			{
				o.LayoutElement.PrefferedSize = v;
			}, (BoundsLayoutElementNode o) => o.LayoutElement.PrefferedSize, default(Size));
			map.Register("PreferredFromReal", delegate(BoundsLayoutElementNode o, bool v)
			{
				o.LayoutElement.PrefferedFromReal = v;
			}, (BoundsLayoutElementNode o) => o.LayoutElement.PrefferedFromReal, true);
			map.Register("StretchMode", delegate(BoundsLayoutElementNode o, int v)
			{
				o.LayoutElement.StretchMode = (StretchMode)v;
			}, (BoundsLayoutElementNode o) => (int)o.LayoutElement.StretchMode, 0);
			map.Register("StretchDirection", delegate(BoundsLayoutElementNode o, int v)
			{
				o.LayoutElement.StretchDirection = (StretchDirection)v;
			}, (BoundsLayoutElementNode o) => (int)o.LayoutElement.StretchDirection, 0);
			map.Register("HAlignment", delegate(BoundsLayoutElementNode o, int v)
			{
				o.LayoutElement.HAlignment = (HAlignment)v;
			}, (BoundsLayoutElementNode o) => (int)o.LayoutElement.HAlignment, 0);
			map.Register("VAlignment", delegate(BoundsLayoutElementNode o, int v)
			{
				o.LayoutElement.VAlignment = (VAlignment)v;
			}, (BoundsLayoutElementNode o) => (int)o.LayoutElement.VAlignment, 0);
			map.Register("LayoutElementFlags", delegate(BoundsLayoutElementNode o, int v)
			{
				o.LayoutElementFlags = (LayoutElementFlags)v;
			}, (BoundsLayoutElementNode o) => (int)o.LayoutElementFlags, 0);
			// The base registration runs on the same map, so this map also carries MinSize,
			// FreeSpacePart, MinimumFromPref, Ignore and AbstractNode's entries.
			return LayoutElementNode<BoundsLayoutElement>.RegisterProperties(map);
		}

		/// <summary>
		/// The sides that follow the screen (set by the scene).
		/// </summary>
		public LayoutElementFlags LayoutElementFlags { get; set; }

		public BoundsLayoutElementNode(Game game, int capacity = 0)
			: base(game, new BoundsLayoutElement(), capacity)
		{
		}

		protected override void SetContentInternal(AbstractNode content)
		{
			base.LayoutElement.Node = content;
		}
	}
}
