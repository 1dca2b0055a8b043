/*
 * Matches a scatter response that is not a bonus. The MakeRequest free-spin and regular
 * transitions all require IsScatter false, so scatter takes precedence over free spins here.
 */
using Evtero.Events;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class MakeRequestToStopScatter<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public MakeRequestToStopScatter(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return !re.Response.IsBonus && re.Response.IsScatter;
		}
	}
}
