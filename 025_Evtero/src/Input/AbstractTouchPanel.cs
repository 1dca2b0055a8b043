using System;
using Evtero.Platform;

namespace Evtero.Input
{
    /// <summary>
    /// Raises the touch events the platform feeds in through the Do methods. While disabled no
    /// touch event goes out; pointer moves (a mouse or pen hovering) go out only while pointer
    /// events are enabled.
    /// </summary>
    public abstract class AbstractTouchPanel : Disposable, ITouchPanel
    {
        public event Action<Touch> Down;
        public event Action<Touch, Touch> Move;
        public event Action<Touch, Touch> Up;
        public event Action<Touch> Cancel;
        public event Action<Touch> PointerMoved;
        public event Action<Touch, Direction, float> WheelChanged;

        public bool IsEnabled { get; set; } = true;

        public bool IsPointerEnabled { get; set; } = true;

        public PointerType PointerType { get; set; }

        public void DoDown(Touch down)
        {
            if (IsEnabled)
                Down?.Invoke(down);
        }

        public void DoMove(Touch down, Touch move)
        {
            if (IsEnabled)
                Move?.Invoke(down, move);
        }

        public void DoUp(Touch down, Touch up)
        {
            if (IsEnabled)
                Up?.Invoke(down, up);
        }

        public void DoPointerMove(Touch pointerMove)
        {
            if (IsEnabled && IsPointerEnabled)
                PointerMoved?.Invoke(pointerMove);
        }

        public void DoWheelChanged(Touch touch, Direction direction, float wheelDelta)
        {
            if (IsEnabled)
                WheelChanged?.Invoke(touch, direction, wheelDelta);
        }

        public void DoCancel(Touch cancel)
        {
            if (IsEnabled)
                Cancel?.Invoke(cancel);
        }
    }
}
