/*
 * Adapts any AbstractAction to the interval API. Begin and End run the base first and then the
 * wrapped action. Update steps the wrapped action with lastupdatetime and lets the base decide
 * completion only once that Step returns true; until then it reports not done. AsInterval returns
 * interval actions as they are and wraps all others.
 */
using System;

namespace Evtero.Actions.Interval {
    public class IntervalAction : AbstractIntervalAction {
        private readonly AbstractAction _action;

        public IntervalAction(AbstractAction action) {
            _action = action;
        }

        public AbstractAction Action {
            get { return _action; }
        }

        public override void Begin() {
            base.Begin();
            _action.Begin();
        }

        public override void End() {
            base.End();
            _action.End();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime) {
            if (_action.Step(lastupdatetime))
                return base.Update(elapsedtime, lastupdatetime);

            return false;
        }
    }

    public static class IntervalActionExt {
        public static AbstractIntervalAction AsInterval(this AbstractAction action) {
            if (action is AbstractIntervalAction interval)
                return interval;
            return new IntervalAction(action);
        }
    }
}
