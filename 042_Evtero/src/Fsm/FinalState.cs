/*
 * Leaf state that always reports itself finished and, as soon as it is entered, calls DoFinish so
 * its ancestors check whether they are finished too.
 */
using Evtero.Events;

namespace Evtero.Fsm
{
    public class FinalState : AbstractState
    {

        public FinalState(BaseState parent = null) : base(parent)
        {
        }

        public override bool IsFinished()
        {
            return true;
        }

        protected override void OnEntering(Event e)
        {
        }

        protected override void OnEntered(Event e)
        {
            DoFinish();
        }

        protected override void OnExit(Event e)
        {
        }
    }
}
