/*
 * Moves a scene node onto a target container over a fixed time and exposes the flight as a task.
 * Animate cancels any pending task, drops the previous activator, then builds a linear move and
 * starts it on a new ActionActivator driven by the frame pulse. When the activator raises Ended,
 * FlyFinished runs the optional target callback, clears the shared state and completes the task.
 * Only one flight is tracked at a time, so a new Animate call replaces the one in progress.
 */
namespace ZALVETIA.Common.DragonRun
{
    using System;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Ext;
    using Evtero.Scene.V3;
    using XLog;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Nito.AsyncEx;

    public class DragonRunObjectFlyAnimator
    {
        private readonly IFramePulse _framePulse;

        private ActionActivator     _actionActivator;

        private TaskCompletionSource _moveCompletion;

        private Action              _flyTargetAnimation;

        /// <summary>
        /// Length of the move in milliseconds; it defaults to 500 and applies to every flight from
        /// this instance.
        /// </summary>
        private int                 _flyDuration;

        public DragonRunObjectFlyAnimator(IFramePulse framePulse, int flyDuration = 500)
        {
            _framePulse = framePulse;
            _flyDuration = flyDuration;
        }

        public Task Animate(ControlNode animatedObject, ContainerNode flyTarget, Action flyTargetAnimation = null)
        {
            // A flight still in progress is replaced, and its caller's task ends as canceled
            // instead of completing.
            _moveCompletion?.SetCanceled();

            _moveCompletion = new TaskCompletionSource();

            _flyTargetAnimation = flyTargetAnimation;

            // Unsubscribing the old activator here stops its Ended event from completing the new
            // task.
            DisposeActionActivator();

            _actionActivator = new ActionActivator(_framePulse, null);

            _actionActivator.Ended += FlyFinished;

            _actionActivator.Action = CreateMovement(animatedObject, flyTarget);

            _actionActivator.Start();

            return _moveCompletion.Task;
        }

        private SequenceInterval CreateMovement(ControlNode animatedObject, ContainerNode flyTarget)
        {
            var seq = new SequenceInterval(new AbstractIntervalAction[]
            {
                new ParallelInterval(new List<AbstractIntervalAction>()
                {
                    new MoveToObjectV3(animatedObject, flyTarget)
                    {
                        DurationInMilliseconds = _flyDuration
                    }.WithInterpolateFunction(Vector2D.LinearInterpolation),
                })
            });

            return new SequenceInterval(new List<AbstractIntervalAction>
            {
                seq
            });
        }

        private void FlyFinished()
        {
            _flyTargetAnimation?.Invoke();

            var moveCompletion = _moveCompletion;
            // Clearing the field before completion means a later Animate will not try to cancel a
            // task that has already finished.
            _moveCompletion = null;

            DisposeActionActivator();

            moveCompletion.SetResult();
        }

        private void DisposeActionActivator()
        {
            if (_actionActivator == null)
                return;

            _actionActivator.Stop();

            _actionActivator.Ended -= FlyFinished;

            _actionActivator = null;
        }
    }
}
