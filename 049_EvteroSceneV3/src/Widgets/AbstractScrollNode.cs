/*
 * Defines the abstract scroll widget that couples a NumericBar with a direction, hide behavior and
 * style. Invalidate feeds the bar its virtual content sizes, Show and Hide act only in Auto style,
 * and touch handling turns a drag into a bar position that is reported through Dragging rather
 * than applied here.
 */
using System;
using Evtero.Events;
using Evtero.Scene;
using Evtero.Utils;
using Evtero.Models;
using Evtero.Components;

namespace Evtero.Scene.V3.Widgets
{
    public abstract class AbstractScrollNode : WidgetNode
    {
        protected AbstractScrollNode(Game game) : base(game, 0) { }

        public abstract NumericBar NumericBar { get; set; }
        public abstract Direction Direction { get; set; }
        public abstract ScrollBarHideBehavior HideBehavior { get; set; }
        public abstract ScrollBarStyle Style { get; set; }

        /// <summary>
        /// Updates the virtual content parameters of the bar from the bounds of this node and of its parent.
        /// </summary>
        public void Invalidate()
        {
            if (_parent == null) return;
            switch (Direction)
            {
                case Direction.Horizontal:
                    // A MinDefaultVirtualPageSize other than the bar's default overrides this
                    // node's extent, and a positive VirtualContentSize overrides the parent's.
                    // Example: with both left at their defaults, node width 20 and parent width
                    // 400 give SetVirtualContentParameters(20, 400).
                    int contentWidth = (NumericBar.MinDefaultVirtualPageSize != NumericBar.DefaultMinVirtualPageSize) ? NumericBar.MinDefaultVirtualPageSize : BoundingRect.Width;
                    int parentWidth = (NumericBar.VirtualContentSize > 0) ? NumericBar.VirtualContentSize : _parent.BoundingRect.Width;

                    NumericBar.SetVirtualContentParameters(contentWidth, parentWidth);
                    break;
                case Direction.Vertical:
                    int contentHeight = (NumericBar.MinDefaultVirtualPageSize != NumericBar.DefaultMinVirtualPageSize) ? NumericBar.MinDefaultVirtualPageSize : BoundingRect.Height;
                    int parentHeight = (NumericBar.VirtualContentSize > 0) ? NumericBar.VirtualContentSize : _parent.BoundingRect.Height;

                    NumericBar.SetVirtualContentParameters(contentHeight, parentHeight);
                    break;
            }
        }

        public void Show()
        {
            // Shows only when the bar has content to scroll.
            if (Style == ScrollBarStyle.Auto && NumericBar.HasScrollingContent())
            {
                HideBehavior.Show();
            }
        }

        public void Hide()
        {
            if (Style == ScrollBarStyle.Auto)
            {
                HideBehavior.Hide();
            }
        }

        float _virtPos;
        public event Action<float> Dragging;

        protected override void OnTouch(AbstractTouchEvent e)
        {
            if (CaptureTouch)
            {
                if (e is TouchEvent)
                {
                    // A press records the virtual position at which the drag starts.
                    _virtPos = NumericBar.Value.VirtPos;
                }
                else if (e is MoveEvent)
                {
                    MoveEvent moveEvent = (MoveEvent)e;
                    Input.Touch iniposition = moveEvent.Touch;
                    Input.Touch position = moveEvent.MoveTouch;
                    // The offset is measured from the initial touch, not from the previous move.
                    // Example: start position 50 and a touch moved from x 100 to x 130 give
                    // CalculatePosition(80).
                    float difference = (Direction == Direction.Horizontal) ? position.Location.X - iniposition.Location.X : position.Location.Y - iniposition.Location.Y;
                    float value = NumericBar.CalculatePosition(difference + _virtPos);
                    if (Dragging != null) Dragging(value);
                }
                // Every event is captured while CaptureTouch is set, including event types other
                // than touch and move.
                e.Capture(this);
            }
        }
    }
}
