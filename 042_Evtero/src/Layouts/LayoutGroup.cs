/*
 * A container that hands layout to a strategy held by an ElementInfoCollection. Each child's size
 * info is stored in that collection at the child's own index, and the combined info is reported
 * upward. Placement reads back each child's computed position and size and offsets it by the
 * group's position. Padding, spacing, alignment, strategy and maximum size pass straight through
 * to the collection.
 */
using System;

namespace Evtero.Layouts
{
    public class LayoutGroup : AbstractLayoutGroup
    {
        private readonly Elements.ElementInfoCollection _elementInfoCollection;

        public LayoutGroup(Elements.AbstractStrategy strategy)
        {
            _elementInfoCollection = new Elements.ElementInfoCollection(5, strategy);
        }

        public Rectangle Padding
        {
            get => _elementInfoCollection.Padding;
            set => _elementInfoCollection.Padding = value;
        }

        public Size Spacing
        {
            get => _elementInfoCollection.Spacing;
            set => _elementInfoCollection.Spacing = value;
        }

        public Segments.SegmentAlignMode HorizontalAlign
        {
            get => _elementInfoCollection.HAlignMode;
            set => _elementInfoCollection.HAlignMode = value;
        }

        public Segments.SegmentAlignMode VerticalAlign
        {
            get => _elementInfoCollection.VAlignMode;
            set => _elementInfoCollection.VAlignMode = value;
        }

        public Elements.AbstractStrategy Strategy { get => _elementInfoCollection.Strategy; set => _elementInfoCollection.Strategy = value; }

        public Size MaxSize { get => _elementInfoCollection.MaxSize; set => _elementInfoCollection.MaxSize = value; }

        public override void AddElement(ILayoutElement element)
        {
            // The child's info is captured once here; later changes to the child reach the
            // collection only through UpdateElementInfo.
            base.AddElement(element);
            element.GetElementInfo(out var elementInfo);
            _elementInfoCollection.Add(elementInfo);
        }

        public override void InsertElement(int index, ILayoutElement element)
        {
            base.InsertElement(index, element);
            element.GetElementInfo(out var elementInfo);
            _elementInfoCollection.Insert(index, elementInfo);
        }

        public override void RemoveElementAt(int index)
        {
            base.RemoveElementAt(index);
            _elementInfoCollection.RemoveAt(index);
        }

        public override void ClearElements()
        {
            base.ClearElements();
            _elementInfoCollection.Clear();
        }

        public override void UpdateElementInfo()
        {
            // Re-reads every child's info into the same slot, which keeps the collection aligned
            // with the child list.
            for (int i = 0; i < Elements.Count; i++)
            {
                Elements[i].GetElementInfo(out var info);
                _elementInfoCollection.Set(i, info);
            }
        }

        protected override void CalcElementInfo(out Elements.ElementInfo info)
        {            
            // Children are refreshed first so that the combined info reflects their current state.
            UpdateElementInfo();
            _elementInfoCollection.GetOverallElementInfo(out info);
        }

        public override void SetElementRect(ref Vector2D position, ref SizeF size)
        {
            // The size is assigned before the per-child results are read from the collection.
            _elementInfoCollection.Size = size;
            var elements = _elementInfoCollection.Elements;
            // The loop runs over the collection's count but also indexes the child list; the
            // overrides above keep both at the same length.
            for (int i = 0; i < _elementInfoCollection.Count; i++)
            {
                ref var element = ref elements[i];
                Vector2D currentPosition = new Vector2D(position.X + element.Position.X, position.Y + element.Position.Y);
                Elements[i].SetElementRect(ref currentPosition, ref element.Size);
            }
            Dirty = false;
        }

        public override void GetCalculatedRect(out RectangleF rectangle)
        {
            // With no children these starting extremes are never replaced and go into the result
            // unchanged.
            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;
            for (int i = 0; i < Elements.Count; i++)
            {
                Elements[i].GetCalculatedRect(out RectangleF rect);
                left = Math.Min(left, rect.X);
                top = Math.Min(top, rect.Y);
                right = Math.Max(right, rect.X + rect.Width);
                bottom = Math.Max(bottom, rect.Y + rect.Height);
            }
            // Padding works as a rectangle of edge widths: X and Y are the left and top, and Width
            // and Height are the right and bottom. Example: children spanning 10 to 50
            // horizontally, with Padding X 2 and Width 3, give X 8 and Width 45.
            rectangle.X = left - Padding.X;
            rectangle.Y = top - Padding.Y;
            rectangle.Width = right - left + Padding.X + Padding.Width;
            rectangle.Height = bottom - top + Padding.Y + Padding.Height;
        }
    }
}
