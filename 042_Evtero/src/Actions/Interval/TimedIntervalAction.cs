/*
 * Keeps restarting a wrapped action for a fixed duration. Whenever the action's Step reports
 * completion, the counter rises. While the counter stays below Iterations, or whenever Iterations
 * is 0, the action is then restarted and Loop is raised with the count. Completion is always left
 * to base.Update, so the duration bounds the run whatever the iteration count.
 */
using System;
using System.Collections.Generic;

namespace Evtero.Actions.Interval {
    public class TimedIntervalAction : AbstractIntervalAction {
        private uint _iteration;

        public readonly AbstractAction Action;

        public int Iterations;

        public event Action<uint> Loop;

        public TimedIntervalAction(AbstractAction action, float duration = 0.0f) {
            Action = action;
            DurationInMilliseconds = duration;
        }

        public uint Iteration {
            get { return _iteration; }
        }

        public override void Begin() {
            base.Begin();
            _iteration = 0U;
            Action.Begin();
        }

        public override void End() {
            Action.End();
            base.End();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime) {
            if (Action.Step(lastupdatetime)) {
                _iteration++;
                // Example with Iterations 2: the first completion makes the count 1, restarts the
                // action and raises Loop. The second makes it 2, and the action is not restarted
                // again.
                if (_iteration < Iterations || Iterations == 0) {
                    Action.Begin();
                    if (Loop != null) {
                        Loop(Iteration);
                    }
                }
            }

            return base.Update(elapsedtime, lastupdatetime);
        }

        public override IReadOnlyList<AbstractAction> GetInnerActions() {
            return new[] { Action };
        }
    }
}
