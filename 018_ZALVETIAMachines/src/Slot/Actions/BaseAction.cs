using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Actions
{
    /// <remarks>Performance optimization. Construction of action cost resources, and in most cases we need to build them after creation of an instance of such action class!!!</remarks>
    public abstract class BaseAction : AbstractIntervalAction
    {
        private AbstractAction _action;

        protected abstract AbstractIntervalAction Build();

        /// <summary>
        /// The inner action is built lazily on the first Begin and reused after that, so repeating
        /// this action does not rebuild it.
        /// </summary>
        public override void Begin()
        {
            _action = _action ?? Build();

            base.Begin();

            if (_action != null)
                _action.Begin();
        }

        public override void End()
        {
            if (_action != null)
                _action.End();
            base.End();
        }

        /// <summary>
        /// A null build result means this action never reports done.
        /// </summary>
        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            if (_action == null)
                return false;

            _action.Step(lastupdatetime);
            return _action == null || _action.IsDone;
        }
    }
}
