/*
 * Wraps a LayoutElement of type U as a scene node. Layout groups reach the element through
 * ILayoutElementHolder, and its sizing flags are published through a static PropertyMap. In DEBUG
 * builds, the node also outlines the element's current size whenever DebugOptions.DrawLayoutArea
 * is set.
 */
using System.Diagnostics;
using Size = Evtero.Size;
using Evtero.Components;
using Evtero.Dev;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Graphics.Primitives;
using Evtero.Layouts;
using Evtero.Models;
using Polyline = Evtero.Polyline;

namespace Evtero.Scene.V2.Layout
{
	public abstract class LayoutElementSceneObject<U> : SceneObject, ILayoutElementHolder where U : LayoutElement
	{
		public readonly U LayoutElement;

		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		/// <summary>
		/// Four layout properties are registered here, and the map is then passed to SceneObject so
		/// the base scene properties sit in the same map. Subclasses such as
		/// BoundsLayoutElementSceneObject call this last in their own chain.
		/// </summary>
		protected new static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<LayoutElementSceneObject<U>, Size>("MinSize", 
				(o, v) => o.LayoutElement.MinimumSize = v,
                (o) => o.LayoutElement.MinimumSize);
            map.Register<LayoutElementSceneObject<U>, Size>("FreeSpacePart",
                (o, v) => o.LayoutElement.FreeSpacePart = v,
                (o) => o.LayoutElement.FreeSpacePart);
            map.Register<LayoutElementSceneObject<U>, bool>("MinimumFromPref",
                (o, v) => o.LayoutElement.MinimumFromPreffered = v,
                (o) => o.LayoutElement.MinimumFromPreffered);
            map.Register<LayoutElementSceneObject<U>, bool>("Ignore",
                (o, v) => o.LayoutElement.Ignore = v,
                (o) => o.LayoutElement.Ignore);
            return SceneObject.RegisterProperties(map);
		}

		protected LayoutElementSceneObject(Evtero.Game game, U layoutElement) : base(game)
		{
			LayoutElement = layoutElement;
		}

		public ILayoutElement LayoutElementInterface
		{
			get { return LayoutElement; }
		}

		protected override void DrawSelf(RenderContext renderContext)
		{
			// The vertex-based batch: the outline is added as ready vertices.
			DebugDrawLayoutBounds(renderContext.VertexBasedQuadBatch);
		}

		/// <summary>
		/// Because of the Conditional attribute, calls to this method are dropped when DEBUG is not
		/// defined, so release builds draw no outline.
		/// </summary>
		[Conditional("DEBUG")]
		private void DebugDrawLayoutBounds(QuadBatch quadBatch)
		{
			if (DebugOptions.DrawLayoutArea)
			{
				// Five points trace the rectangle from (0,0) through the element's Size and back
				// to (0,0), closing the outline in local space.
				Evtero.Graphics.Primitives.Polyline line = new Evtero.Graphics.Primitives.Polyline(1, true, new [] {
					new Polyline.PolylinePoint(new Evtero.Vector2D(0, 0)),
					new Polyline.PolylinePoint(new Evtero.Vector2D(0, LayoutElement.Size.Height)),
					new Polyline.PolylinePoint(new Evtero.Vector2D(LayoutElement.Size.Width, LayoutElement.Size.Height)),
					new Polyline.PolylinePoint(new Evtero.Vector2D(LayoutElement.Size.Width, 0)),
					new Polyline.PolylinePoint(new Evtero.Vector2D(0, 0))
				});
				Color color;
				// A color registered for this node in LayoutAreaColors wins; otherwise the default
				// layout area color is used.
				if (!DebugOptions.LayoutAreaColors.TryGetValue(this, out color))
				{
					color = DebugOptions.DefaultLayoutAreaColor;
				}

				// Shifting right by 2 divides by four, the vertices per quad: 16 vertices give 4
				// quads.
				quadBatch.BeginBatch(null, line.Vertices.Length >> 2);
                quadBatch.AddQuads(line.Vertices, line.Vertices.Length >> 2, ref TransformModel.WorldTransform.Position, ref TransformModel.WorldTransform.Origin, ref TransformModel.WorldTransform.Transform, ref color);
			}
		}
	}
}
