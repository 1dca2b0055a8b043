/*
 * Matches any response with IsBonus set. Every other Stop transition that tests a response
 * requires IsBonus false, so among them a bonus response matches only this one.
 */
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.GameStateMachine.Transitions
{
	public class StopToBonus<TResponse> : ResponseTransition<TResponse> where TResponse : SpinResponse
	{
		public StopToBonus(AbstractState targetState, ResponseHolder<TResponse> responseHolder) : base(targetState, responseHolder) {}

		protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
		{
			return re.Response.IsBonus;
		}
	}
}
