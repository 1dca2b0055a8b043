/*
 * Fires only on a SpinEvent, which is the event that ScatterToFreeSpin and StopToFreeSpin post
 * after they finish.
 */
using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class IdleToMakeRequest : AbstractTransition
	{
		public IdleToMakeRequest(AbstractState targetState) : base(targetState) {}

		public override bool EventTest(Event e)
		{
			var ret = false;

			if (e is SpinEvent)
			{
				ret = true;
			}

			return ret;
		}
	}
}
