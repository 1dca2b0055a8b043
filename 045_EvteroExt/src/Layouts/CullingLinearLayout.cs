/*
 * Draws a V2 linear layout but skips children outside a world-space rectangle. For each visible
 * child in sorted order, it builds a world bounding rectangle from the child's world position,
 * origin, bounds and world transform. It draws the child only if that rectangle intersects
 * WorldCullRect, which the caller sets in world coordinates.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Scene.V2;

namespace Evtero.Ext.Layouts
{
   public class CullingLinearLayout : LinearLayout
   {
      public Rectangle WorldCullRect;

      public CullingLinearLayout(Game game, Direction direction) : base(game, direction)
      {
      }

      public override void Draw(RenderContext renderSupport)
      {
         var childs = SortedChildren.VisibleComponents;
         int count = childs.Count;
         if (count > 0)
         {
            var items = childs.Collection;
            var cullRect = new RectangleF(WorldCullRect.X,WorldCullRect.Y,WorldCullRect.Width, WorldCullRect.Height);

            for (int i = 0; i < count; i++)
            {
               var item = items[i];
               RectangleF childRect;
               RectangleF.BoundingRectangle(item.TransformModel.WorldTransform.Position, item.TransformModel.Origin, item.BoundingRect, item.TransformModel.WorldTransform.Transform, out childRect);
               if (RectangleF.Intersects(cullRect,childRect))
               {
                  item.Draw(renderSupport);
               }
            }
         }
      }
   }
}
