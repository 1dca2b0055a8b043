/*
 * Matches any response with IsScatter set. Unlike the MakeRequest and Stop scatter transitions, it
 * does not check IsBonus, so a response with both flags set passes here.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class InitToScatter<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public InitToScatter(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.IsScatter;
		}
	}
}
