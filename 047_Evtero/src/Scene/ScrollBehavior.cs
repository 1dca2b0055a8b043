/*
 * Contract for turning pointer gestures into scroll positions: callers feed Down, Move and Up, or
 * Cancel, and pass viewport and content sizes through SetParams. Subclasses report each new offset
 * through ChangePosition and the end of motion through ScrollFinished; both events are raised only
 * when something is subscribed.
 */
using Evtero;
using Evtero.Components;
using Evtero.Events;
using System;

using Evtero.Scene;
namespace Evtero.Scene
{
    public abstract class ScrollBehavior
    {
        public abstract void Cancel();

        public abstract void Down(Vector2D position);

        public abstract void Move(Vector2D position, float dx, float dy, float dt);

        public abstract void Up(Vector2D position, float dx, float dy, float dt);

        public abstract void SetParams(in Size scrollSize, in Size contentSize);

        public event Action<Vector2D> ChangePosition;

        public event Action ScrollFinished;

        protected void OnChangePosition(Vector2D position)
        {
            if (!(ChangePosition is null))
                ChangePosition(position);
        }

        protected void OnScrollFinished()
        {
            if (!(ScrollFinished is null))
                ScrollFinished();
        }
    }
}
