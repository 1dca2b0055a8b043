using System;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.LoyaltyProgram
{
    /// <summary>
    /// The terms and conditions' text scrolled up and down: it takes the text's place in the
    /// scene, keeps the text's laid-out size as its view (or the height given, where not zero),
    /// and shows the scroll bar only when the text is taller than the view.
    /// </summary>
    public class LoyaltyTermsAndConditionsScrollArea : ScrollAreaNode
    {
        private readonly MultilineBitmapTextNode _text;
        private readonly Size _viewSize;

        public LoyaltyTermsAndConditionsScrollArea(Game game, MultilineBitmapTextNode text, NinePatchScrollBarNode scrollBar,
            int viewportHeight)
            : base(game, Size.Empty)
        {
            _text = text;
            Size textSize = text.BoundingRect.Size();
            _viewSize = new Size(textSize.Width, viewportHeight > 0 ? viewportHeight : textSize.Height);
            if (text.Parent is ContainerNode parent)
            {
                parent.RemoveChild(text, ComponentRemoveMode.Remove);
                parent.AddChild(this);
            }
            TransformModel.Position = text.TransformModel.Position;
            text.TransformModel.Position = Vector2D.Zero;
            AddContent(text);
            VerticalBar = scrollBar;
        }

        /// <summary>
        /// Sizes the content to the text as it now reads; a text taller than the view shows its
        /// scroll bar through showScrollBar.
        /// </summary>
        public void CalculateScrollArea(Action showScrollBar)
        {
            _text.CalculateBounds(BoundsCalculateOption.None);
            ContentSize = new Size(_viewSize.Width, _text.BoundingRect.Height);
            ViewportSize = _viewSize;
            TouchableArea = new Rectangle(_viewSize);
            if (ContentSize.Height > _viewSize.Height)
            {
                showScrollBar?.Invoke();
            }
        }
    }
}
