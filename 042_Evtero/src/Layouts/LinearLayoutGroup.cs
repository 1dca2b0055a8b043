/*
 * A container that lays children out with two independent segment collections, one per axis, each
 * driven by its own strategy. Child i owns column i and row i: its width info goes into the
 * horizontal collection and its height info into the vertical one, both at index i. The strategy
 * chosen for each axis therefore decides whether children line up along that axis or overlap.
 * Placement sets each collection's size, then gives child i the rectangle made from segment i of
 * each axis.
 */
using System;

namespace Evtero.Layouts
{
    public class LinearLayoutGroup : AbstractLayoutGroup
    {
        private readonly Segments.SegmentInfoCollection _hSegmentInfos;
        private readonly Segments.SegmentInfoCollection _vSegmentInfos;

        public LinearLayoutGroup(Segments.AbstractStrategy hStrategy, Segments.AbstractStrategy vStrategy) : base()
        {
            _hSegmentInfos = new Segments.SegmentInfoCollection(5, hStrategy);
            _vSegmentInfos = new Segments.SegmentInfoCollection(5, vStrategy);
        }

        public Size HorizontalPadding { get => _hSegmentInfos.Padding; set => _hSegmentInfos.Padding = value; }

        public Size VerticalPadding { get => _vSegmentInfos.Padding; set => _vSegmentInfos.Padding = value; }

        public int HorizontalSpacing { get => _hSegmentInfos.Spacing; set => _hSegmentInfos.Spacing = value; }

        public int VerticalSpacing { get => _vSegmentInfos.Spacing; set => _vSegmentInfos.Spacing = value; }

        public Segments.SegmentAlignMode HorizontalAlign { get => _hSegmentInfos.AlignMode; set => _hSegmentInfos.AlignMode = value; }

        public Segments.SegmentAlignMode VerticalAlign { get => _vSegmentInfos.AlignMode; set => _vSegmentInfos.AlignMode = value; }

        public Segments.AbstractStrategy HorizontalStrategy { get => _hSegmentInfos.Strategy; set => _hSegmentInfos.Strategy = value; }

        public Segments.AbstractStrategy VerticalStrategy { get => _vSegmentInfos.Strategy; set => _vSegmentInfos.Strategy = value; }

        public int HorizontalMaxSize { get => _hSegmentInfos.MaxSize; set => _hSegmentInfos.MaxSize = value; }

        public int VerticalMaxSize { get => _vSegmentInfos.MaxSize; set => _vSegmentInfos.MaxSize = value; }

        /// <summary>
        /// Both segment collections grow and shrink with the child list, so Width and Height both
        /// equal the child count.
        /// </summary>
        public Size LayoutSize => new Size(_hSegmentInfos.Count, _vSegmentInfos.Count);

        /// <summary>
        /// Every caller in this class passes the child's index as both column and row, which keeps
        /// the two collections in step with the child list.
        /// </summary>
        protected void InsertElementInfo(int column, int row, in Elements.ElementInfo elementInfo)
        {
            _hSegmentInfos.Insert(column, elementInfo.Width);
            _vSegmentInfos.Insert(row, elementInfo.Height);
        }

        protected void SetElementInfo(int column, int row, in Elements.ElementInfo elementInfo)
        {
            _hSegmentInfos.Set(column, elementInfo.Width);
            _vSegmentInfos.Set(row, elementInfo.Height);
        }

        protected void RemoveElementInfoAt(int column, int row)
        {
            _hSegmentInfos.RemoveAt(column);
            _vSegmentInfos.RemoveAt(row);
        }

        protected void ClearElementInfos()
        {
            _hSegmentInfos.Clear();
            _vSegmentInfos.Clear();
        }

        public override void AddElement(ILayoutElement element)
        {
            base.AddElement(element);
            
            // These counts are read before the collections grow, so they equal the new child's
            // index.
            Size layoutSize = LayoutSize;
            element.GetElementInfo(out Elements.ElementInfo info);
            InsertElementInfo(layoutSize.Width, layoutSize.Height, info);
        }

        public override void InsertElement(int index, ILayoutElement element)
        {
            base.InsertElement(index, element);

            element.GetElementInfo(out Elements.ElementInfo info);
            InsertElementInfo(index, index, info);
        }

        public override void RemoveElementAt(int index)
        {
            base.RemoveElementAt(index);

            RemoveElementInfoAt(index, index);
        }

        public override void ClearElements()
        {
            base.ClearElements();

            ClearElementInfos();
        }

        public override void UpdateElementInfo()
        {
            // Refreshes every slot from its child so the strategies see current sizes.
            for (int i = 0; i < Elements.Count; i++)
            {
                Elements[i].GetElementInfo(out var info);
                SetElementInfo(i, i, info);
            }
        }

        protected override void CalcElementInfo(out Elements.ElementInfo info)
        {
            // Children are refreshed before each axis combines its entries into the overall width
            // and height.
            UpdateElementInfo();
            _hSegmentInfos.GetOverallSegmentInfo(out info.Width);
            _vSegmentInfos.GetOverallSegmentInfo(out info.Height);
        }

        public override void SetElementRect(ref Vector2D position, ref SizeF size)
        {
            // Each axis receives only its own extent, and the segment arrays are read after both
            // sizes are set.
            _hSegmentInfos.Size = size.Width;
            _vSegmentInfos.Size = size.Height;
            SetSegments(position, _hSegmentInfos.Segments, _vSegmentInfos.Segments);
            Dirty = false;
        }

        protected void SetSegments(in Vector2D position, Segments.Segment[] hSegments, Segments.Segment[] vSegments)
        {
            // Segment i of each axis belongs to child i, and segment positions are shifted by the
            // group's position. Example: a group at (10, 20) with a horizontal segment at 5 and a
            // vertical one at 0 puts the child at (15, 20).
            for (int i = 0; i < Elements.Count; i++)
            {
                Vector2D currentPosition = new Vector2D(position.X + hSegments[i].Position, position.Y + vSegments[i].Position);
                SizeF size = new SizeF(hSegments[i].Size, vSegments[i].Size);
                Elements[i].SetElementRect(ref currentPosition, ref size);
            }
        }

        public override void GetCalculatedRect(out RectangleF rectangle)
        {
            // With no children these extremes stay unchanged and go into the result as they are.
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
            // Each padding Size holds the leading edge in Width and the trailing edge in Height.
            // This matches the strategies, which start at Origin plus Padding.Width and subtract
            // Width plus Height from the size.
            rectangle.X = left - HorizontalPadding.Width;
            rectangle.Y = top - VerticalPadding.Width;
            rectangle.Width = right - left + HorizontalPadding.Width + HorizontalPadding.Height;
            rectangle.Height = bottom - top + VerticalPadding.Width + VerticalPadding.Height;
        }
    }
}
