/*
 * Matches any response with FreeSpins.Count 0, ignoring the bonus and scatter flags and the
 * previous response; a Count of 1 or more makes it return false.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class RegularSpinToIdle<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public RegularSpinToIdle(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.FreeSpins.Count == 0;
		}
	}
}
