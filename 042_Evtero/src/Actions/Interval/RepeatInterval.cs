/*
 * Replays one interval action a set number of times, restarting it with Begin whenever its Step
 * reports completion and raising Loop with the new count. Completion comes from this counting
 * alone, since Update never calls base.Update. The duration is the child's duration times
 * TotalIterations, so the default of 0 iterations gives a zero duration while the action repeats
 * without end.
 */
using System;
using System.Collections.Generic;

namespace Evtero.Actions.Interval {
    public class RepeatInterval : AbstractIntervalAction {
        public readonly int TotalIterations;
        private int _iteration;

        public readonly AbstractIntervalAction Action;

        public event Action<int> Loop;

        public RepeatInterval(AbstractIntervalAction action, int iterations = 0) {
            Action = action;
            TotalIterations = iterations;
            DurationInMilliseconds = action.DurationInMilliseconds * TotalIterations;
        }

        public int Iteration {
            get { return _iteration; }
        }

        public override void Begin() {
            base.Begin();
            _iteration = 0;
            Action.Begin();
        }

        public override void End() {
            Action.End();
            base.End();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime) {
            if (Action.Step(lastupdatetime)) {
                // Example with 3 iterations: the first two completions raise the count to 1 and 2,
                // each restarting the child and raising Loop. The third makes it 3 and returns
                // true without a Loop. With 0 the count keeps rising and never equals 0.
                if (_iteration < TotalIterations || TotalIterations == 0) {
                    ++_iteration;
                }

                if (_iteration != TotalIterations) {
                    Action.Begin();
                    if (Loop != null) {
                        Loop(Iteration);
                    }

                    return false;
                }

                return true;
            }

            return false;
        }

        public override IReadOnlyList<AbstractAction> GetInnerActions() {
            return new[] { Action };
        }
    }
}
