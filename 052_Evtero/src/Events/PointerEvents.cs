/*
 * Event classes for pointer, touch and gesture input. Each one carries the Touch values that
 * produced it, mostly in readonly fields. AbstractPointerEvent is the root, AbstractTouchEvent
 * derives from it, and AbstractGestureEvent derives from AbstractTouchEvent. Events that span an
 * interaction, such as MoveEvent, UpEvent and DragDropEvent, keep the begin touch in the inherited
 * Touch and a later touch in a field of their own. HoverEvent stands apart: it derives from Event
 * directly and has PointerType set when it is dispatched.
 */
using System.Numerics;
using Evtero.Input;

namespace Evtero.Events
{
  public class AbstractPointerEvent : Event
  {
    public readonly Touch Touch;
    public AbstractPointerEvent(Touch touch) { this.Touch = touch; }
  }

  public class AbstractTouchEvent : AbstractPointerEvent
  {
    public AbstractTouchEvent(Touch touch) : base(touch) { }
  }

  public class AbstractGestureEvent : AbstractTouchEvent
  {
    public AbstractGestureEvent(Touch touch) : base(touch) { }
  }

  public sealed class CancelTouchEvent : AbstractTouchEvent
  {
    public CancelTouchEvent(Touch touch) : base(touch) { }
  }

  public sealed class DoubleTouchEvent : AbstractGestureEvent
  {
    public DoubleTouchEvent(Touch touch) : base(touch) { }
  }

  public class HoverEvent : Event
  {
    public readonly bool Hover;
    public PointerType PointerType;
    public HoverEvent(bool hover) { this.Hover = hover; }
    /// <summary>
    /// PointerType is stored before the call to Event.Accept, so one instance can be sent for
    /// different pointer types. The field keeps whichever type was passed last, and it is not
    /// readonly like the other fields here.
    /// </summary>
    public void Accept(IEventListener listener, PointerType pointerType)
    {
      this.PointerType = pointerType;
      base.Accept(listener);
    }
  }

  public sealed class LongTouchEvent : AbstractGestureEvent
  {
    public LongTouchEvent(Touch touch) : base(touch) { }
  }

  public sealed class MoveEvent : AbstractTouchEvent
  {
    public readonly Touch MoveTouch;
    public MoveEvent(Touch beginTouch, Touch moveTouch) : base(beginTouch) { this.MoveTouch = moveTouch; }
  }

  public sealed class PinchEvent : AbstractGestureEvent
  {
    public readonly Touch Touch1, Touch2;
    public readonly float PreviousDistance, CurrentDistance, Scale;
    /// <summary>
    /// The inherited Touch holds the begin touch. Scale is stored as passed; the constructor does
    /// not derive it from PreviousDistance and CurrentDistance.
    /// </summary>
    public PinchEvent(Touch begin, Touch touch1, Touch touch2, float prevDistance, float curDistance, float scale) : base(begin)
    {
      this.Touch1 = touch1;
      this.Touch2 = touch2;
      this.PreviousDistance = prevDistance;
      this.CurrentDistance = curDistance;
      this.Scale = scale;
    }
  }

  public class PointerMoveEvent : AbstractPointerEvent
  {
    public PointerMoveEvent(Touch touch) : base(touch) { }
  }

  public sealed class SwipeEvent : AbstractGestureEvent
  {
    public readonly SwipeDirection Direction;
    public SwipeEvent(Touch t, SwipeDirection direction) : base(t) { this.Direction = direction; }
  }

  /// <summary>
  /// Unlike most gesture events here it is not sealed, so subclasses may extend it. State is kept
  /// alongside the begin and current touches.
  /// </summary>
  public class DragDropEvent : AbstractGestureEvent
  {
    public readonly Touch CurrentTouch;
    public readonly DragDropState State;
    public DragDropEvent(Touch beginTouch, Touch currentTouch, DragDropState state) : base(beginTouch)
    {
      this.CurrentTouch = currentTouch;
      this.State = state;
    }
  }

  public sealed class TapEvent : AbstractGestureEvent
  {
    public TapEvent(Touch touch) : base(touch) { }
  }

  public sealed class TouchEvent : AbstractTouchEvent
  {
    public TouchEvent(Touch touch) : base(touch) { }
  }

  public sealed class UpEvent : AbstractTouchEvent
  {
    public readonly Touch UpTouch;
    public UpEvent(Touch beginTouch, Touch upTouch) : base(beginTouch) { this.UpTouch = upTouch; }
  }

  public sealed class WheelEvent : AbstractPointerEvent
  {
    public readonly float WheelDelta;
    public readonly Direction Direction;
    /// <summary>
    /// WheelDelta and Direction are stored independently, and nothing here checks that they agree.
    /// </summary>
    public WheelEvent(Touch touch, Direction direction, float wheelDelta) : base(touch)
    {
      this.WheelDelta = wheelDelta;
      this.Direction = direction;
    }
  }
}
