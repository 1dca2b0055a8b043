/*
 * A response transition that fires on a StopEvent alone. Its EventTest replaces the base check, so
 * it needs neither a ResponseEvent nor any response flag to match.
 */
using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class ImmediatelyStopToStop<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public ImmediatelyStopToStop(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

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
