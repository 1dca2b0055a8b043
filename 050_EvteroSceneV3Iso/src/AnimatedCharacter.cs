/*
 * Moves a character smoothly toward a target by driving an interpolation action from a frame-pulse
 * activator, with each interpolated value written back into Position2D. AnimateMove restarts the
 * move from the current position and sets its duration from distance over Speed.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Utils;

namespace Evtero.Scene.V3.Iso
{
    public class AnimatedCharacter : Character
    {
        private readonly ActionActivator _moveActivator;
        protected readonly InterpolateIntervalAction<Vector2D> _moveAction;

        public AnimatedCharacter(IFramePulse framePulse, AbstractNode view) : base(view)
        {
            _moveAction = new InterpolateIntervalAction<Vector2D>();
            _moveAction.InterpolateFunction = Vector2D.LinearInterpolationDelegate;
            _moveAction.ValueChange += v =>
            {
                Position2D = v;
            };
            _moveActivator = new ActionActivator(framePulse, _moveAction);
        }

        public void AnimateMove(in Vector2D targetPosition)
        {
            Vector2D.Distance(in Position2D, in targetPosition, out float distance);

            // Stopping first abandons any move in progress, so the new move starts from wherever
            // the character currently is.
            _moveActivator.Stop();
            _moveAction.StartValue = Position2D;
            _moveAction.EndValue = targetPosition;
            // Duration grows with distance: 100 units at Speed 2 lasts 50 ms.
            _moveAction.DurationInMilliseconds = distance / Speed;
            _moveActivator.Start();
        }
    }
}
