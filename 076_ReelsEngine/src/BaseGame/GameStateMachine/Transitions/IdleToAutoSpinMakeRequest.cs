/*
 * A transition that fires only for an AutoSpinEvent; any other event, including a SpinEvent or a
 * response event, returns false.
 */
using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class IdleToAutoSpinMakeRequest : AbstractTransition
	{
		public IdleToAutoSpinMakeRequest(AbstractState targetState) : base(targetState) {}

		public override bool EventTest(Event e)
		{
			var ret = false;

			if (e is AutoSpinEvent)
			{
				ret = true;
			}

			return ret;
		}
	}
}
