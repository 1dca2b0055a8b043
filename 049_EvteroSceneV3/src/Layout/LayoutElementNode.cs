/*
 * Base scene container for nodes that take part in a layout through one typed LayoutElement,
 * exposed to layout groups via ILayoutElementHolder. Its static PropertyMap lets minimum size,
 * free-space share, the minimum-from-preferred flag and the ignore flag be set by name, on top of
 * AbstractNode's entries. A DEBUG-only helper outlines the element's area.
 */
using System.Diagnostics;
using Evtero.Components;
using Evtero.Dev;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Layouts;
using Evtero.Polyline;

namespace Evtero.Scene.V3.Layout
{
	public abstract class LayoutElementNode<U> : ContainerNode, ILayoutElementHolder where U : LayoutElement
	{
		public readonly U LayoutElement;

		/// <summary>
		/// Subclasses declare their own static map and chain to RegisterProperties, so each type's
		/// map holds its own entries plus the inherited ones.
		/// </summary>
		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public ILayoutElement LayoutElementInterface
		{
			get
			{
				return LayoutElement;
			}
		}

		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register("MinSize", delegate(LayoutElementNode<U> o, Size v)
			{
				o.LayoutElement.MinimumSize = v;
			}, (LayoutElementNode<U> o) => o.LayoutElement.MinimumSize, default(Size));
			map.Register("FreeSpacePart", delegate(LayoutElementNode<U> o, Size v)
			{
				o.LayoutElement.FreeSpacePart = v;
			}, (LayoutElementNode<U> o) => o.LayoutElement.FreeSpacePart, default(Size));
			map.Register("MinimumFromPref", delegate(LayoutElementNode<U> o, bool v)
			{
				o.LayoutElement.MinimumFromPreffered = v;
			}, (LayoutElementNode<U> o) => o.LayoutElement.MinimumFromPreffered, true);
			map.Register("Ignore", delegate(LayoutElementNode<U> o, bool v)
			{
				o.LayoutElement.Ignore = v;
			}, (LayoutElementNode<U> o) => o.LayoutElement.Ignore, false);
			return AbstractNode.RegisterProperties(map);
		}

		protected LayoutElementNode(Game game, U layoutElement, int capacity = 0)
			: base(game, capacity)
		{
			LayoutElement = layoutElement;
		}

		public override void Draw(RenderContext renderContext)
		{
			base.Draw(renderContext);
		}

		/// <summary>
		/// The Conditional attribute drops calls to this method from builds without DEBUG defined.
		/// </summary>
		[Conditional("DEBUG")]
		private void DebugDrawLayoutBounds(QuadBatch quadBatch)
		{
			if (DebugOptions.DrawLayoutArea)
			{
				// Five points trace the element's rectangle in local space and close back at the
				// start. For example, a 100x40 element gives (0,0), (0,40), (100,40), (100,0),
				// (0,0).
				Evtero.Graphics.Primitives.Polyline polyline = new Evtero.Graphics.Primitives.Polyline(1f, true, new PolylinePoint[]
				{
					new PolylinePoint(new Vector2D(0f, 0f)),
					new PolylinePoint(new Vector2D(0f, LayoutElement.Size.Height)),
					new PolylinePoint(new Vector2D(LayoutElement.Size.Width, LayoutElement.Size.Height)),
					new PolylinePoint(new Vector2D(LayoutElement.Size.Width, 0f)),
					new PolylinePoint(new Vector2D(0f, 0f))
				});
				if (!DebugOptions.LayoutAreaColors.TryGetValue(this, out var color))
				{
					color = DebugOptions.DefaultLayoutAreaColor;
				}
				// Shifting right by two divides the vertex count by four, one quad per four
				// vertices; 16 vertices give 4 quads.
				int quadCount = polyline.Vertices.Length >> 2;
				quadBatch.BeginBatch(null, quadCount);
				quadBatch.AddQuads(polyline.Vertices, quadCount, ref TransformModel.WorldTransform.Position, ref TransformModel.WorldTransform.Origin, ref TransformModel.WorldTransform.Transform, ref color);
			}
		}
	}
}
