/*
 * Runs a fixed set of interval actions side by side, with the longest child duration as its own.
 * Begin starts every child after the base, and End ends every child before the base. Update steps
 * each child with lastupdatetime and reports completion only when all of them do.
 */
using System.Collections.Generic;
using Evtero.Utils;

namespace Evtero.Actions.Interval {
    public class ParallelInterval : AbstractIntervalAction {
        public readonly AbstractIntervalAction[] ChildActions;

        public ParallelInterval(params AbstractIntervalAction[] actions) {
            // Starting at -1 means an empty list leaves the duration at -1.
            float max = -1.0f;

            ChildActions = actions;
            for (int i = 0; i < actions.Length; ++i) {
                if (max < actions[i].DurationInMilliseconds) {
                    max = actions[i].DurationInMilliseconds;
                }
            }

            DurationInMilliseconds = max;
        }

        public ParallelInterval(IReadOnlyList<AbstractIntervalAction> actions) : this(actions.GetArray()) {
        }

        public override void Begin() {
            base.Begin();
            for (int i = 0; i < ChildActions.Length; ++i) {
                ChildActions[i].Begin();
            }
        }

        public override void End() {
            for (int i = 0; i < ChildActions.Length; ++i) {
                ChildActions[i].End();
            }

            base.End();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime) {
            bool completed = true;
            for (int i = 0; i < ChildActions.Length; ++i) {
                // Uses &= rather than && so every child is stepped on every tick, even after an
                // earlier child returned false.
                completed &= ChildActions[i].Step(lastupdatetime);
            }

            return completed;
        }

        public override IReadOnlyList<AbstractAction> GetInnerActions() {
            return ChildActions;
        }
    }
}
