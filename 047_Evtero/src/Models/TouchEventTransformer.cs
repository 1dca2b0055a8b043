/*
 * Maps touch events between coordinate spaces using a TransformModel's world transform. The public
 * Transform and InvertTransform choose a direction by passing one of two static per-touch
 * delegates to the protected overload. That overload rebuilds the event with each touch it carries
 * mapped. Events that are not touch events are returned as they are.
 */
using System;
using Evtero.Events;
using Evtero.Input;

namespace Evtero.Models
{
    public class TouchEventTransformer
    {
        public static TouchEventTransformer DefaultTouchTransformer = new TouchEventTransformer();

        /// <summary>
        /// The delegate's signature selects the static Touch overload of InvertTransform; the
        /// instance overload that takes an Event has a different signature.
        /// </summary>
        public static readonly Func<Touch, TransformModel, Touch>
            InvertTransformDelegate = InvertTransform;

        public static readonly Func<Touch, TransformModel, Touch>
            TransformDelegate = Transform;

        public Event InvertTransform(Event e, TransformModel model)
        {
            return Transform(e, model, InvertTransformDelegate);
        }

        public Event Transform(Event e, TransformModel model)
        {
            return Transform(e, model, TransformDelegate);
        }

        /// <summary>
        /// Virtual, so a subclass can handle more kinds of event.
        /// </summary>
        protected virtual Event Transform(Event e, TransformModel model, Func<Touch, TransformModel, Touch> transformFunction)
        {
            var touchEvent = e as AbstractTouchEvent;
            if (touchEvent != null)
            {
                Touch newTouch = transformFunction(touchEvent.Touch, model);
                // Checked with is, so any subclass of TouchEvent is rebuilt as a plain TouchEvent.
                if (e is TouchEvent)
                {
                    touchEvent = new TouchEvent(newTouch);
                }
                else
                {
                    // Move and up events carry a second touch, which is mapped with the same
                    // function.
                    var moveEvent = e as MoveEvent;
                    if (moveEvent != null)
                    {
                        Touch newMove = transformFunction(moveEvent.MoveTouch, model);
                        touchEvent = new MoveEvent(newTouch, newMove);
                    }
                    else
                    {
                        var upEvent = e as UpEvent;
                        if (upEvent != null)
                        {
                            Touch newUp = transformFunction(upEvent.UpTouch, model);
                            touchEvent = new UpEvent(newTouch, newUp);
                        }
                    }
                }

                // For any other kind of AbstractTouchEvent, touchEvent still refers to the
                // original event, so that event is returned unchanged and newTouch is discarded.
                e = touchEvent;
            }
            return e;
        }

        public static Touch InvertTransform(Touch touch, TransformModel model)
        {
            var v = new Vector2D(touch.Location);
            Vector2D p;
            TransformOrigin2D.InvertTransformVector(ref model.WorldTransform, ref v, out p);
            // The mapped position is cast to int, which truncates toward zero, so 12.9 becomes 12
            // and -0.7 becomes 0; device type, id, primary flag and time are copied.
            return new Touch(touch.DeviceType, touch.IsPrimary, touch.TouchId, new Point((int)p.X, (int)p.Y), touch.Time);
        }

        public static Touch Transform(Touch touch, TransformModel model)
        {
            var v = new Vector2D(touch.Location);
            Vector2D p;
            TransformOrigin2D.TransformVector(ref model.WorldTransform, ref v, out p);
            return new Touch(touch.DeviceType, touch.IsPrimary, touch.TouchId, new Point((int)p.X, (int)p.Y), touch.Time);
        }
    }
}
