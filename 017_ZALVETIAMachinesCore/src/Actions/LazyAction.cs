using System;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Core.Actions
{
    /// <summary>
    /// Takes the action it plays only when it begins, so it plays whatever its source holds then;
    /// no action plays nothing.
    /// </summary>
    public class LazyAction : AbstractIntervalAction
    {
        private readonly Func<AbstractIntervalAction> _factory;
        private AbstractIntervalAction _action;

        public LazyAction(Func<AbstractIntervalAction> factory)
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
            if (_action != null && !_action.IsDone)
                _action.End();
            base.End();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            return _action.IsDone || _action.Step(lastupdatetime);
        }
    }
}
