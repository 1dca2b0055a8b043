/*
 * A table that scales each visible item by its distance from the viewport centre. The middle item
 * is drawn at CenterItemScale, and items at the half-diagonal distance are drawn at SideItemScale.
 * Paddings of half the viewport minus the first and last item sizes let those edge items scroll to
 * the centre too. A touch and release on the same index scrolls that item to the centre.
 * EndUpdateContent recomputes scale, position and draw order for every visible item after each
 * content update, using _multiplier, which is kept current whenever either scale or the viewport
 * changes.
 */
using Evtero.Components;
using Evtero.MVC;
using Index = Evtero.MVC.Index;
using System;
using System.Linq;

namespace Evtero.Scene.V3.Widgets
{
    public class CarouselTableNode : TableNode
    {
        /// <summary>
        /// Scales draw order. With 5 visible items and scale 0.85, an item gets DrawOrder (int)(5 *
        /// 100 * 0.85) = 425, so larger items get higher order.
        /// </summary>
        public static int DefaultDrawOrderMultiplier = 100;
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        private float _sideItemScale;
        private float _centerItemScale;
        /// <summary>
        /// The distance over which the scale falls by one unit. It is recomputed from the viewport
        /// size and both scales.
        /// </summary>
        private float _multiplier;
        /// <summary>
        /// The index from the last touch-down. It is used to tell a tap from a touch that ends on
        /// another item, and is cleared by IgnoreAutoScroll.
        /// </summary>
        private Index? _lastTouchedIndex;

        public override PropertyMap GetPropertyMap()
        {
            return CarouselTableNode.PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<CarouselTableNode, float>("SideItemScale", (o, v) => o.SideItemScale = v, o => o.SideItemScale, (float?)0);
            map.Register<CarouselTableNode, float>("CenterItemScale", (o, v) => o.CenterItemScale = v, o => o.CenterItemScale, (float?)0);
            return TableNode.RegisterProperties(map);
        }

        public CarouselTableNode(Game game, IDataViewBinding binding = null, int capacity = 0)
            :base(game, binding, capacity)
        {
            // Each setter recomputes _multiplier. The first call briefly works with
            // CenterItemScale still 0, but the second call leaves it correct.
            SideItemScale = 0.7f;
            CenterItemScale = 1.0f;
        }

        public float SideItemScale
        {
            get => _sideItemScale;
            set 
            {
                _sideItemScale = value;
                RecalculateMultiplier();
            }
        }

        public float CenterItemScale
        {
            get => _centerItemScale;
            set
            {
                _centerItemScale = value;
                RecalculateMultiplier();
            }
        }

        /// <summary>
        /// The viewport's centre point in content coordinates: the scroll offset plus half the
        /// viewport size.
        /// </summary>
        private Vector2D ContentCenter => new Vector2D(ContentOffset.X + ViewportSize.Width / 2f, ContentOffset.Y + ViewportSize.Height / 2f);

        /// <summary>
        /// Gets centered index. The center can be shifted up to <paramref name="maxDeviation"/> from actual center, otherwise invalid index will be returned
        /// </summary>
        /// <param name="maxDeviation">0..1 normalized value</param>
        /// <returns>centered index or invalid index</returns>
        public Index GetCenteredIndex(float maxDeviation)
        {
            var center = ContentCenter;
            // The point is truncated to int before being looked up in rows and columns.
            var centerIndex = DataModel.Index(RowAt((int)center.Y), ColumnAt((int)center.X));
            if(!centerIndex.IsValid)
            {
                return Index.Invalid;
            }
            var indexRect = VisualRect(centerIndex);
            // maxDeviation 0.2 makes checkRect 120% of the item's size around the centre; the item
            // counts as centred only if that rect contains the item's rect.
            var rscale = 1f + maxDeviation;
            var checkRect = new RectangleF(center.X - indexRect.Width * rscale / 2f, center.Y - indexRect.Height * rscale / 2f, indexRect.Width * rscale, indexRect.Height * rscale);
            return RectangleF.Contains(ref checkRect, ref indexRect) ? centerIndex : Index.Invalid;
        }

        public void ScrollTo(Index index)
        {
            // Clears the pending tap first, then scrolls so the item's rect is centred in the
            // viewport.
            IgnoreAutoScroll();
            ScrollTo(CalculateIndexOffset(index));
        }

        public void Center(Index index)
        {
            // Assigns the offset directly instead of going through ScrollTo.
            ContentOffset = CalculateIndexOffset(index);
        }

        public void IgnoreAutoScroll()
        {
            _lastTouchedIndex = null;
        }

        protected override void DoIndexTouch(Index index)
        {
            base.DoIndexTouch(index);
            _lastTouchedIndex = index;
        }

        protected override void DoIndexTouchUp(Index index)
        {
            base.DoIndexTouchUp(index);
            // Both touch-down and release must hit the same index, and IgnoreAutoScroll in between
            // cancels the scroll. ScrollTo(index) clears _lastTouchedIndex itself, so a single tap
            // scrolls only once.
            if(_lastTouchedIndex.HasValue && _lastTouchedIndex.Value == index)
            {                
                ScrollTo(index);
            }
        }

        protected override void ContentChanging(in Size size)
        {
            base.ContentChanging(size);
            // Item counts or sizes may have changed, and the paddings depend on the first and last
            // item sizes.
            UpdatePaddings();
        }

        protected override void ViewPortChanging(in Size size)
        {
            base.ViewPortChanging(size);
            // The multiplier depends on the viewport's half-diagonal, and the paddings depend on
            // the viewport size.
            RecalculateMultiplier();
            UpdatePaddings();
        }

        protected override void EndUpdateContent()
        {
            base.EndUpdateContent();
            Vector2D center = ContentCenter;
            var visibleIndexes = VisibleIndexes();
            foreach (var visualIndex in visibleIndexes)
            {
                var vr = visualIndex.VisualRect;
                var indexCenter = new Vector2D(vr.X + vr.Width / 2f, vr.Y + vr.Height / 2f);
                var distance = Vector2D.Distance(center, indexCenter);
                // With an 800x600 viewport and scales 1.0 and 0.7, _multiplier is 500/0.3 ≈
                // 1666.7. An item 250 away then gets 1.0 - 0.15 = 0.85.
                var scale = CenterItemScale - distance / _multiplier;
                var scaleVector = new Vector2D(scale, scale);
                // The offset that keeps a scaled item centred in its rect. Scale 0.7 gives margin
                // 0.15, so the item is moved 15% of its width and height inward.
                var margin = (1f - scale) / 2f;
                var position = new Vector2D(vr.X + vr.Width * margin, vr.Y + vr.Height * margin);
                var order = (int)(visibleIndexes.Count * DefaultDrawOrderMultiplier * scale);
                // First throws if no current visible item has this index, so every visible index
                // must have a matching item.
                var item = CurrentVisibleItems.First(it => it.Index == visualIndex.Index);
                // Scroll item views of V3 tables are nodes.
                foreach (AbstractNode view in item.ScrollItem.Views)
                {
                    view.TransformModel.Scale = scaleVector;
                    view.TransformModel.Position = position;
                    view.DrawOrder = order;
                }
            }
        }

        private void RecalculateMultiplier()
        {
            var center = new Vector2D(ViewportSize.Width/2f, ViewportSize.Height / 2f);
            // Half the viewport diagonal divided by the scale range. An item that far from the
            // centre gets exactly SideItemScale. Equal scales give an infinite multiplier, so
            // every item gets CenterItemScale.
            _multiplier = Vector2D.Distance(center, Vector2D.Zero) / (CenterItemScale - SideItemScale);
        }

        private void CalculatePaddings(int viewportSize, Func<int, int> getItemSizeFunc, int itemsCount, out int first, out int second)
        {
            // With a viewport height of 600 and a first row 200 high, the leading padding is 200,
            // so the first row can sit in the middle. This uses integer division.
            first = (viewportSize - getItemSizeFunc(0)) / 2;
            second = (viewportSize - getItemSizeFunc(itemsCount - 1)) / 2;
        }

        private void UpdatePaddings()
        {
            CalculatePaddings(ViewportSize.Height, RowHeight, DataModel.RowsCount, out var top, out var bottom);
            CalculatePaddings(ViewportSize.Width, ColumnWidth, DataModel.ColumnsCount, out var left, out var right);

            // Vertical values come from rows and horizontal values from columns, passed in top,
            // left, bottom, right order.
            SetPadding(top, left, bottom, right);
        }

        private Vector2D CalculateIndexOffset(Index index)
        {
            var rect = VisualRect(index);
            // With rect X 1000, width 200 and viewport width 800, the offset X is 1000 - 300 =
            // 700. The viewport then spans 700 to 1500, and the item's centre, 1100, is in its
            // middle.
            return new Vector2D(rect.X - (ViewportSize.Width - rect.Width) / 2, rect.Y - (ViewportSize.Height - rect.Height) / 2);
        }

    }
}
