/*
 * Wraps an interval action that is built by a factory only on the first Begin and then reused.
 * Each update steps the inner action by lastupdatetime and finishes when it reports IsDone. End
 * and Skip end the inner action first, then this one.
 */
using System;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace Evtero.Ext.Actions
{
    public class OnceFactoredLazyAction : AbstractIntervalAction, ISkippableAction
    {
        private readonly Func<AbstractIntervalAction> _actionFactory;
        private AbstractIntervalAction _action;

        public OnceFactoredLazyAction(Func<AbstractIntervalAction> actionFactory)
        {
            _actionFactory = actionFactory;
        }

        public override void Begin()
        {
            base.Begin();

            // Keeps the first built instance, so restarting this action begins the same inner
            // action again instead of building a new one.
            _action = _action ?? _actionFactory.Invoke();
            _action.Begin();
        }

        public override void End()
        {
            // The inner action is absent if End or Skip runs before any Begin, hence the
            // null-conditional call.
            _action?.End();
            base.End();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            _action.Step(lastupdatetime);
            return Finished();
        }

        private bool Finished()
        {
            return _action.IsDone;
        }

        public void Skip()
        {
            End();
        }
    }
}
