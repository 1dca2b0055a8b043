/*
 * Provides V3 versions of the linear layout and its culling variant, built on ContainerNode and
 * AbstractNode. The layout stacks children the way the V2 one does, except that a child's extent
 * is read from its BoundingRect. The layout reports its own extent by replacing its BoundingRect.
 * The culling subclass draws only those visible children whose world bounds meet WorldCullRect.
 */
using System;
using System.Collections.Generic;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace Evtero.Ext.Layouts.V3
{
   public class CullingLinearLayout : LinearLayout
   {
      public Rectangle WorldCullRect;

      public CullingLinearLayout(Game game, Direction direction) : base(game, direction)
      {
      }

      /// <summary>
      /// Children are tested in sorted visible order. Each child's world bounding rectangle comes
      /// from its world position, origin, bounds and world transform, and a child outside
      /// WorldCullRect is not drawn at all.
      /// </summary>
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

   public class LinearLayout : ContainerNode
   {
      public enum Direction
      {
         Horizontal,
         Vertical
      }

      private readonly Direction _direction;
      /// <summary>
      /// Layout order, kept apart from the container's child ordering; Insert changes only the
      /// position in this list.
      /// </summary>
      private readonly List<AbstractNode> _childs;

      public int GetChildsCount()
      {
         return _childs.Count;
      }

      public Vector2D GetChildPosition(int i)
      {
         return _childs[i].TransformModel.Position;
      }

      public Size GetChildSize(int i)
      {
         // Read from the bounding rect, the same value Layout uses to advance the offset.
         return _childs[i].BoundingRect.Size();
      }

      /// <summary>
      /// The direction defaults to horizontal here, while the V2 layout requires one.
      /// </summary>
      public LinearLayout(Game game, Direction direction = Direction.Horizontal) : base(game, 0)
      {
         _direction = direction;
         _childs = new List<AbstractNode>();
      }

      public void Layout()
      {
         Vector2D pos = Vector2D.Zero;
         // Each child is placed at the running offset on the layout axis, and its coordinate on
         // the other axis is left as it is.
         foreach (var child in _childs)
         {
            if (_direction == Direction.Horizontal)
            {
               // Writes only when the position is off by more than 0.01, so an equal position is
               // not reassigned.
               if (System.Math.Abs(child.TransformModel.Position.X - pos.X) > 0.01f)
               {
                  child.TransformModel.Position = new Vector2D(pos.X, child.TransformModel.Position.Y);
               }

               pos.X += child.BoundingRect.Width;
            }
            else
            {
               if (System.Math.Abs(child.TransformModel.Position.Y - pos.Y) > 0.01f)
               {
                  child.TransformModel.Position = new Vector2D(child.TransformModel.Position.X, pos.Y);
               }

               pos.Y += child.BoundingRect.Height;
            }
         }

         // The extent is the last child's position plus its bounds on both axes, truncated to int.
         // Example, vertical heights 20 and 40: Y positions 0 and 20, height 20 + 40 = 60. The
         // width is the last child's X plus its width, not the width of the widest child.
         if (_childs.Count > 0)
         {
            var child = _childs[_childs.Count - 1];
            var size = new Size((int) child.TransformModel.Position.X + child.BoundingRect.Width, (int) child.TransformModel.Position.Y + child.BoundingRect.Height);
            if (BoundingRect.Width != size.Width || BoundingRect.Height != size.Height)
            {
               BoundingRect = new Rectangle(size);
            }
         }
         else if (BoundingRect.Width != Size.Empty.Width || BoundingRect.Height != Size.Empty.Height)
         {
            // With no children the bounds shrink to an empty rectangle, and this assignment
            // happens only if they are not empty already.
            BoundingRect = new Rectangle(Size.Empty);
         }
      }

      /// <summary>
      /// Lays out once at initialization; later changes to the children need an explicit Layout
      /// call.
      /// </summary>
      protected override void OnInitialize()
      {
         base.OnInitialize();
         Layout();
      }

      public void Add(AbstractNode child)
      {
         AddChild(child);
         _childs.Add(child);
      }

      public void Remove(AbstractNode child)
      {
         RemoveChild(child);
         _childs.Remove(child);
      }

      public void Insert(int index, AbstractNode child)
      {
         AddChild(child);
         _childs.Insert(index, child);
      }

      public new void RemoveAll(ComponentRemoveMode mode = ComponentRemoveMode.DestroyOrRecycle)
      {
         base.RemoveAllChildren(mode);
         _childs.Clear();
      }
   }
}
