/*
 * Base for containers of layout elements. It keeps an ordered child list that subclasses mirror in
 * their own per-child info, and it answers the size query through CalcElementInfo unless Ignore is
 * set. It also offers an integer-rectangle entry point that forwards to the abstract placement
 * call. Dirty starts true, and subclasses clear it once they have placed their children.
 */
using System;
using System.Collections.Generic;

namespace Evtero.Layouts
{
    public abstract class AbstractLayoutGroup : ILayoutElement
    {
        /// <summary>
        /// Children are held in layout order, and subclasses index their per-child data by the same
        /// positions, so every change must go through the virtual add, insert, remove and clear
        /// methods.
        /// </summary>
        protected readonly List<ILayoutElement> Elements;
        public bool Dirty;
        public abstract void UpdateElementInfo();

        protected abstract void CalcElementInfo(out Elements.ElementInfo info);

        public abstract void SetElementRect(ref Vector2D position, ref SizeF size);

        public abstract void GetCalculatedRect(out RectangleF rectangle);

        public bool Ignore { get; set; }

        protected AbstractLayoutGroup()
        {
            Elements = new List<ILayoutElement>(5);
            Dirty = true;
        }

        public IReadOnlyList<ILayoutElement> LayoutElements => Elements;

        public virtual void AddElement(ILayoutElement element)
        {
            Elements.Add(element);
        }

        public virtual void InsertElement(int index, ILayoutElement element)
        {
            Elements.Insert(index, element);
        }

        public virtual void RemoveElementAt(int index)
        {
            Elements.RemoveAt(index);
        }

        public int IndexOf(ILayoutElement element)
        {
            return Elements.IndexOf(element);
        }

        public virtual void ClearElements()
        {
            Elements.Clear();
        }

        public void GetElementInfo(out Elements.ElementInfo info)
        {
            if (Ignore)
            {
                // The name is fully qualified because in this expression the field Elements would
                // otherwise be found before the namespace of the same name.
                info = Evtero.Layouts.Elements.ElementInfo.Empty;
                return;
            }
            CalcElementInfo(out info);
        }

        public void SetElementRect(in Rectangle rectangle)
        {
            Vector2D position = new Vector2D(rectangle.X, rectangle.Y);
            SizeF size = new SizeF(rectangle.Width, rectangle.Height);
            SetElementRect(ref position, ref size);
        }
    }
}
