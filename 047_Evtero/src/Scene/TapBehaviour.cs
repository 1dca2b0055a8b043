/*
 * Contract for tap recognition: subclasses receive down, move, up and cancel and raise PointTouch
 * and PointTouchUp, which do nothing when no one is subscribed.
 */
using Evtero.Actions;
using System;

namespace Evtero.Scene
{
    public abstract class TapBehaviour
    {
        public event Action<Vector2D> PointTouch;

        public event Action<Vector2D> PointTouchUp;

        /// <summary>
        /// Movement limit that DefaultTapBehaviour compares against squared distance, so it is in
        /// squared units.
        /// </summary>
        public float Threshold
        {
            get;
            set;
        }

        protected void DoPointTouch(Vector2D point)
        {
            if (!(PointTouch is null))
                PointTouch(point);
        }

        protected void DoPointTouchUp(Vector2D point)
        {
            if (!(PointTouchUp is null))
                PointTouchUp(point);
        }

        public abstract void OnDown(Vector2D p);
        public abstract void OnMove(Vector2D p1, Vector2D p2);
        public abstract void OnUp(Vector2D p2);
        public abstract void OnCancel(Vector2D p);
    }
}
