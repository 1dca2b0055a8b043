/*
 * Stacks V2 scene objects one after another along a horizontal or vertical axis, and keeps its own
 * layout-order list beside the scene's child collection. Add, Remove, Insert and RemoveAll update
 * both. Only Layout moves children and resizes the layout, and it runs by itself just once, at
 * initialization, so callers run it again after changing the children.
 */
using System;
using System.Collections.Generic;
using Evtero.Components;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace Evtero.Ext.Layouts
{
   public class LinearLayout : SceneObject
   {
      public enum Direction
      {
         Horizontal,
         Vertical
      }

      private readonly Direction _direction;
      /// <summary>
      /// Layout order; Insert places a child at any index here, while the scene child collection
      /// only receives it through AddChild.
      /// </summary>
      private readonly List<SceneObject> _childs;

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
         return _childs[i].Size;
      }

      public LinearLayout(Game game, Direction direction) : base(game)
      {
         _direction = direction;
         _childs = new List<SceneObject>();
      }

      public void Layout()
      {
         Vector2D pos = Vector2D.Zero;
         foreach (var child in _childs)
         {
            if (_direction == Direction.Horizontal)
            {
               // Positions are only written when they differ by more than 0.01, so repeating
               // Layout on an unchanged list assigns nothing.
               if (System.Math.Abs(child.TransformModel.Position.X - pos.X) > 0.01f)
               {
                  child.TransformModel.Position = new Vector2D(pos.X, child.TransformModel.Position.Y);
               }

               pos.X += child.Size.Width;
            }
            else
            {
               if (System.Math.Abs(child.TransformModel.Position.Y - pos.Y) > 0.01f)
               {
                  child.TransformModel.Position = new Vector2D(child.TransformModel.Position.X, pos.Y);
               }

               pos.Y += child.Size.Height;
            }
         }

         // The size comes from the last child alone: its position plus its size on both axes, with
         // positions truncated to int. Example, horizontal widths 30 and 50: positions 0 and 30,
         // width 30 + 50 = 80, and height equal to that child's Y plus its height.
         if (_childs.Count > 0)
         {
            var child = _childs[_childs.Count - 1];
            var size = new Size((int) child.TransformModel.Position.X + child.Size.Width, (int) child.TransformModel.Position.Y + child.Size.Height);
            if (Size.Width != size.Width || Size.Height != size.Height)
            {
               Size = size;
            }
         }
         else if (Size.Width != Size.Empty.Width || Size.Height != Size.Empty.Height)
         {
            Size = Size.Empty;
         }
      }

      protected override void OnInitialize()
      {
         base.OnInitialize();
         Layout();
      }

      public void Add(SceneObject child)
      {
         AddChild(child);
         _childs.Add(child);
      }

      public void Remove(SceneObject child)
      {
         RemoveChild(child);
         _childs.Remove(child);
      }

      public void Insert(int index, SceneObject child)
      {
         AddChild(child);
         _childs.Insert(index, child);
      }

      /// <summary>
      /// Clears both collections; the removal mode applies only to the scene children.
      /// </summary>
      public new void RemoveAll(ComponentRemoveMode mode = ComponentRemoveMode.DestroyOrRecycle)
      {
         base.RemoveAllChildren(mode);
         _childs.Clear();
      }
   }
}
