/*
 * Draws only those visible children whose world-space bounds intersect a rectangle set from
 * outside. For each child, the child's position, origin, local BoundingRect and world transform
 * are combined into a world rectangle. That rectangle is tested against WorldCullRect, and
 * children that don't overlap are skipped for this frame.
 */
using System;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Models;

namespace Evtero.Scene.V2
{
	public class CullingSceneObject : SceneObject
	{
		public Rectangle WorldCullRect;

		public static readonly PropertyMap PropertyMap =
			RegisterProperties(new PropertyMap());

		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<CullingSceneObject, Rectangle>("WorldCullRect",
				(o, r) =>
				{
					o.WorldCullRect = r;
				},
				(o) =>
				{
					return o.WorldCullRect;
				},
				default(Rectangle));

			return SceneObject.RegisterProperties(map);
		}

		///////////////////////////////////////////////////////////////////////
		// Scene Object
		//

		public CullingSceneObject(Game game)
			: base(game)
		{
		}

		protected override void DrawInOrder(RenderContext renderContext)
		{
			// If there are no visible children, nothing is drawn.
			var visibleChildren = SortedChildren.VisibleComponents;

			// Draw children
			if(visibleChildren.Count > 0)
			{
				var visibleObjects = visibleChildren.Collection;
				
				// Converted once, before the loop, rather than once per child.
				var cullRect = (RectangleF) WorldCullRect;
				
				// The loop is bounded by Count and not by the collection's length, so only the
				// first Count entries are visited, in sorted order.
				for(int i = 0; i < visibleChildren.Count; i++)
				{
					var o = visibleObjects[i];

					RectangleF worldRect;
					RectangleF.BoundingRectangle(ref o.TransformModel.WorldTransform.Position,
						ref o.TransformModel.WorldTransform.Origin,
						ref o.BoundingRect,
						ref o.TransformModel.WorldTransform.Transform,
						out worldRect);

					if(RectangleF.Intersects(ref cullRect, ref worldRect))
					{
						o.Draw(renderContext);
					}
				}
			}
		}
	}
}
