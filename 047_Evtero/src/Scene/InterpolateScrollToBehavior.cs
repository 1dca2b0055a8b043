/*
 * Animates a scroll from one position to another over 500 ms with a quadratic ease-out, stepping
 * the interpolation on each frame pulse and reporting every value through ChangePosition. When the
 * action completes, the handler detaches and ScrollFinished is raised; Cancel only detaches, so a
 * cancelled scroll raises nothing.
 */
using Evtero;
using Evtero.Actions.Interval;
using static Evtero.Utils.Tweeners;
using System;

using Evtero.Scene;

namespace Evtero.Scene
{
    public class InterpolateScrollToBehavior : ScrollToBehavior
    {
        private const int DefaultScrollDuration = 500;

        private readonly IFramePulse _framePulse;
        private readonly Action<float> _onUpdateDelegate;

        public readonly InterpolateIntervalAction<Vector2D> Action;

        public InterpolateScrollToBehavior(IFramePulse framePulse)
        {
            _framePulse = framePulse;
            _onUpdateDelegate = OnUpdate;
            Action = new InterpolateIntervalAction<Vector2D>();
            Action.InterpolateFunction = Vector2D.LinearInterpolationDelegate;
            Action.TimeFunction = Quad.EaseOutOnUnitIntervalDelegate;
            Action.DurationInMilliseconds = DefaultScrollDuration;
            Action.ValueChange += OnChangePosition;
        }

        public override void Begin(Vector2D position, Vector2D offset)
        {
            // Detaching first lets Begin restart a running scroll without subscribing the handler
            // twice.
            _framePulse.FramePulsate -= _onUpdateDelegate;
            Action.StartValue = position;
            Action.EndValue = offset;
            Action.Begin();
            _framePulse.FramePulsate += _onUpdateDelegate;
        }

        public override void Cancel()
        {
            _framePulse.FramePulsate -= _onUpdateDelegate;
        }

        private void OnUpdate(float time)
        {
            if (Action.Step(time))
            {
                _framePulse.FramePulsate -= _onUpdateDelegate;
                OnScrollFinished();
            }
        }
    }
}
