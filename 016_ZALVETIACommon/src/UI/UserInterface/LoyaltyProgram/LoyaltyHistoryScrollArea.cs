using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.LoyaltyProgram
{
    /// <summary>
    /// The redeem history's list scrolled up and down: it takes the items holder's place in the
    /// scene, keeps the holder's laid-out size as its view (or the height given, where not zero),
    /// and shows the scroll bar only when the items are taller than the view.
    /// </summary>
    public class LoyaltyHistoryScrollArea : ScrollAreaNode
    {
        private readonly LinearLayoutGroupNode _holder;
        private readonly Size _viewSize;

        public LoyaltyHistoryScrollArea(Game game, Size contentSize, LinearLayoutGroupNode holder,
            NinePatchScrollBarNode scrollBar, int viewportHeight)
            : base(game, contentSize)
        {
            _holder = holder;
            Size holderSize = holder.BoundingRect.Size();
            _viewSize = new Size(holderSize.Width, viewportHeight > 0 ? viewportHeight : holderSize.Height);
            if (holder.Parent is ContainerNode parent)
            {
                parent.RemoveChild(holder, ComponentRemoveMode.Remove);
                parent.AddChild(this);
            }
            TransformModel.Position = holder.TransformModel.Position;
            holder.TransformModel.Position = Vector2D.Zero;
            AddContent(holder);
            VerticalBar = scrollBar;
        }

        public void AddItemsInScrollArea(IList<LoyaltyProgramRedeemHistoryItemUiControl> items)
        {
            foreach (var item in items)
            {
                _holder.AddLayoutElementAsChild(item);
            }
        }

        /// <summary>
        /// Lays the items out and sizes the content to them; a list taller than the view shows
        /// its scroll bar through showScrollBar.
        /// </summary>
        public void CalculateScrollArea(Action showScrollBar)
        {
            _holder.UpdateLayout();
            _holder.CalculateBounds(BoundsCalculateOption.None);
            ContentSize = new Size(_viewSize.Width, _holder.BoundingRect.Height);
            ViewportSize = _viewSize;
            TouchableArea = new Rectangle(_viewSize);
            if (ContentSize.Height > _viewSize.Height)
            {
                showScrollBar?.Invoke();
            }
        }
    }
}
