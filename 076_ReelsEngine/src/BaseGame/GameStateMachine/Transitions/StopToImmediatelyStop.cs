/*
 * Fires on a StopEvent alone, with its EventTest replacing the response check, and after finishing
 * posts a new StopEvent to the root. StopState skips its exit hooks for a StopEvent, so leaving
 * Stop this way raises no ParamedExited.
 */
using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class StopToImmediatelyStop<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public StopToImmediatelyStop(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override void RepostEvent()
		{
			SourceState.Root.SendEvent(new StopEvent());
		}

		public override bool EventTest(Event e)
		{
			var ret = false;

			if (e is StopEvent)
			{
				ret = true;
			}

			return ret;
		}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return true;
		}
	}
}
