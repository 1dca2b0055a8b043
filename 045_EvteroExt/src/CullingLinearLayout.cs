/*
 * Draws a linear layout's children, but only those whose transformed bounds overlap a world-space
 * rectangle. Draw does not call the base Draw. Instead it walks the visible children in sorted
 * order, works out each child's bounding rectangle from its world transform, and draws the child
 * only when that rectangle intersects WorldCullRect.
 */
namespace Evtero.Ext
{
    using Evtero.Components;
    using Evtero.Graphics;
    using Evtero.Scene.V2;

    public class CullingLinearLayout : LinearLayout
    {
        /// <summary>
        /// The culling area in world coordinates. It is converted to a RectangleF at the start of
        /// each Draw, so changes made between frames take effect on the next draw.
        /// </summary>
        public Rectangle WorldCullRect;

        public CullingLinearLayout(Game game, Direction direction) : base(game, direction)
        {
        }

        public override void Draw(RenderContext renderContext)
        {
            // Uses only children already marked visible, in the base's sorted order, so culling
            // further narrows that set.
            Components<SceneObject> visibleComponents = base.SortedChildren.VisibleComponents;
            int count = visibleComponents.Count;
            if (count > 0)
            {
                SceneObject[] collection = visibleComponents.Collection;
                RectangleF outerRect = new RectangleF(WorldCullRect.X, WorldCullRect.Y, WorldCullRect.Width, WorldCullRect.Height);
                for (int i = 0; i < count; i++)
                {
                    SceneObject item = collection[i];
                    RectangleF innerRect;
                    // Combines world position, origin, local BoundingRect and the world matrix, so
                    // a scaled or rotated child is tested by the area it covers on screen.
                    RectangleF.BoundingRectangle(item.TransformModel.WorldPosition, item.TransformModel.Origin, item.BoundingRect, item.TransformModel.WorldTransform.Transform, out innerRect);
                    if (RectangleF.Intersecting(ref outerRect, ref innerRect))
                    {
                        item.Draw(renderContext);
                    }
                }
            }
        }
    }
}
