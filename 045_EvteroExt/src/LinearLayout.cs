/*
 * Stacks child scene objects in a row or column. Layout walks the children in list order, puts
 * each at the running offset along the chosen axis, leaves the other coordinate unchanged, and
 * then sizes the layout to end where the last child ends. Children are held both in the base child
 * collection and in the private _childs list. Add, Insert, Remove and RemoveAll update both, but
 * only _childs decides order and placement. Layout runs during initialization, and none of the
 * mutators call it, so callers must rerun it after changing children.
 */
namespace Evtero.Ext
{
    using Evtero.Components;
    using Evtero.Graphics;
    using Evtero.Scene.V2;
    using System;
    using System.Collections.Generic;

    public class LinearLayout : SceneObject
    {
        private readonly Direction _direction;
        /// <summary>
        /// Its order is the layout order. Insert puts children at a given index only here, not in
        /// the base collection.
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
            this._direction = direction;
            this._childs = new List<SceneObject>();
        }

        public void Layout()
        {
            // The offset starts at zero in the layout's own space and grows by each child's width
            // or height.
            Vector2D position = Vector2D.Zero;
            foreach (SceneObject child in this._childs)
            {
                if (this._direction == Direction.Horizontal)
                {
                    // Writes the position only when it is off by more than 0.01. For example,
                    // widths 100, 50 and 80 give X values of 0, 100 and 150.
                    if (Math.Abs((float) (child.TransformModel.Position.X - position.X)) > 0.01f)
                    {
                        child.TransformModel.Position = new Vector2D(position.X, child.TransformModel.Position.Y);
                    }
                    position.X += child.Size.Width;
                }
                else
                {
                    if (Math.Abs((float) (child.TransformModel.Position.Y - position.Y)) > 0.01f)
                    {
                        child.TransformModel.Position = new Vector2D(child.TransformModel.Position.X, position.Y);
                    }
                    position.Y += child.Size.Height;
                }
            }
            if (this._childs.Count > 0)
            {
                SceneObject lastChild = this._childs[this._childs.Count - 1];
                // Size comes from the last child alone, with its position cast to int. Example:
                // last child at X 150, Y 10, size 80x40 gives 230x50, even if an earlier child is
                // taller.
                Size newSize = new Size(((int) lastChild.TransformModel.Position.X) + lastChild.Size.Width, ((int) lastChild.TransformModel.Position.Y) + lastChild.Size.Height);
                if ((base.Size.Width != newSize.Width) || (base.Size.Height != newSize.Height))
                {
                    base.Size = newSize;
                }
            }
            else if ((base.Size.Width != Evtero.Size.Empty.Width) || (base.Size.Height != Evtero.Size.Empty.Height))
            {
                base.Size = Evtero.Size.Empty;
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            this.Layout();
        }

        public void Add(SceneObject child)
        {
            base.AddChild(child);
            this._childs.Add(child);
        }

        public void Remove(SceneObject child)
        {
            // Disposes the child as well as detaching it, so it cannot be added again afterwards.
            base.RemoveChild(child, ComponentRemoveMode.DisposeAndRemoveFromParent);
            this._childs.Remove(child);
        }

        public void Insert(int index, SceneObject child)
        {
            base.AddChild(child);
            this._childs.Insert(index, child);
        }

        public void RemoveAll(ComponentRemoveMode mode = ComponentRemoveMode.DisposeAndRemoveFromParent)
        {
            // The mode only affects the base removal, and _childs is always cleared.
            base.RemoveAllChildren(mode);
            this._childs.Clear();
        }

        public enum Direction
        {
            Horizontal,
            Vertical
        }     
    }
}
