using System;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Actions
{
    /// <summary>
    /// Builds its action anew on each Begin (from what holds then, such as the current response) and lets it go on
    /// End, so a long-lived plan keeps no finished action alive.
    /// </summary>
    public class GCFriendlyLazyAction : AbstractIntervalAction
    {
        private readonly Func<AbstractIntervalAction> _factory;
        private AbstractIntervalAction _action;

        public GCFriendlyLazyAction(Func<AbstractIntervalAction> factory)
        {
            _factory = factory;
        }

        public override void Begin()
        {
            base.Begin();
            _action = _factory() ?? new EmptyIntervalAction(0);
            _action.Begin();
        }

        public override void End()
        {
            _action?.End();
            _action = null;
            base.End();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            if (_action == null)
                return true;
            _action.Step(lastupdatetime);
            return _action.IsDone;
        }
    }
}
