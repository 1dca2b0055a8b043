/*
 * Contract for an animated scroll from a start position to a target offset, reporting each step
 * through ChangePosition and completion through ScrollFinished; raising either with no subscribers
 * does nothing.
 */
using Evtero;
using Evtero.Models;
using System;

using Evtero.Scene;
namespace Evtero.Scene
{
    public abstract class ScrollToBehavior
    {
        public event Action<Vector2D> ChangePosition;

        public event Action ScrollFinished;

        public abstract void Begin(Vector2D position, Vector2D offset);

        public abstract void Cancel();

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
